using System;
using System.Collections.Generic;
using Microsoft.DataWarehouse.Controls;
using Microsoft.SqlServer.Management.UI.Grid;
using Microsoft.DataTransformationServices.Design;
using System.Windows.Forms;
using System.Drawing;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Wraps a DtsMappingSurfaceControl with easier to use method calls, properties and events using
    /// .NET constructs like the List class.
    /// </summary>
    public class DtsMappingSurfaceControlWrapper
    {
        #region Events

        /// <summary>
        /// Signature for the BeforeMappingCreated and BeforeMappingDeleted delegates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void BeforeMappingEventHandler(object sender, ref BeforeMappingEventArgs e);
        
        /// <summary>
        /// Signature for the AfterMappingCreated and AfterMappingDeleted delegates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void AfterMappingEventHandler(object sender, AfterMappingEventArgs e);

        /// <summary>
        /// The explicit add and remove keep the delegate in a private field. This lets the Raise
        /// methods check it for null and invoke it directly, which a ref argument needs.
        /// </summary>
        BeforeMappingEventHandler mBeforeMappingCreated;
        /// <summary>
        /// Event raised before a mapping is created on the mapping surface
        /// </summary>
        public event BeforeMappingEventHandler BeforeMappingCreated
        {
            add
            {
                mBeforeMappingCreated += value;
            }
            remove
            {
                mBeforeMappingCreated -= value;
            }
        }

        BeforeMappingEventHandler mBeforeMappingDeleted;
        /// <summary>
        /// Event raised before a mapping is deleted from the mapping surface
        /// </summary>
        public event BeforeMappingEventHandler BeforeMappingDeleted
        {
            add
            {
                mBeforeMappingDeleted += value;
            }
            remove
            {
                mBeforeMappingDeleted -= value;
            }
        }

        AfterMappingEventHandler mAfterMappingCreated;
        /// <summary>
        /// Event raised after a mapping is created on the mapping surface
        /// </summary>
        public event AfterMappingEventHandler AfterMappingCreated
        {
            add
            {
                mAfterMappingCreated += value;
            }
            remove
            {
                mAfterMappingCreated -= value;
            }
        }

        AfterMappingEventHandler mAfterMappingDeleted;
        /// <summary>
        /// Event raised after the mapping is deleted from the mapping surface
        /// </summary>
        public event AfterMappingEventHandler AfterMappingDeleted
        {
            add
            {
                mAfterMappingDeleted += value;
            }
            remove
            {
                mAfterMappingDeleted -= value;
            }
        }
        #endregion

        Microsoft.DataTransformationServices.Design.DtsMappingSurfaceControl _controlMappingSurface;
        ToolTip _controlToolTip;
        Timer _controlTimer;

        // columns for the two tables: set at construction and never changed; used to 
        // generate tooltips and the like
        ColumnInformationList _firstTableColumns;
        ColumnInformationList _secondTableColumns;

        // we initiate a drag when the user has done a mouse down and then a mouse move with
        // one of the mouse buttons down;
        // when we start the drag we need to know where the mouse was when the mouse down
        // occurred for starting the drag; we need to know which grid we started the drag
        // from so we know whether to accept a drop
        Point _dragStartedAt;
        Control _dragStartedFrom;

        // the mapping surface provides information about a specific cell in the grids only
        // during drag and drop; when we do a tooltip we need to know which grid the cursor
        // is over and which row so that we can retrieve the appropriate metadata for the
        // tooltip; we record some of the information we need to show a tooltip in these
        // properties; and then to avoid endless flickering tooltips, we let the _controlTimer
        // tick; when it ticks, we check to see whether we've changed these values; if we
        // have then we set the _controlToolTip tooltip data to use for the next tooltip
        Control _toolTipOverControl;
        /// <summary>
        /// HitTestInfo.RowIndex is compared with this field, hence its type. Together with
        /// _toolTipOverControl, it decides whether the tooltip data has to be rebuilt.
        /// </summary>
        long _toolTipRowIndex;
        string _toolTipTitle;
        string _toolTipContents;

        // events are suspended while the constructor adds the initial mappings in bulk,
        // and whenever a caller asks for it through SuspendEvents
        bool _eventsSuspended;

        // keep track of the selected connections so that the user can delete a bunch
        // of connections at a time
        List<SurfaceConnection> _selectedConnections;

        /////////////////////////////////////////////////////////////////
        //
        // Public Methods
        //

        /////////////////////////////////////////////////////////////////
        //
        // DtsMappingSurfaceControlWrapper
        //
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mappingSurfaceControl">Control to wrap</param>
        /// <param name="toolTipControl">Tooltip control used to show tooltips
        /// with relative data types for mapped columns</param>
        /// <param name="firstTableName">Name to display for the first 
        /// table</param>
        /// <param name="firstTableColumns">Columns for the first table</param>
        /// <param name="secondTableName">Name to display for the second 
        /// table</param>
        /// <param name="secondTableColumns">Columns for the second table</param>
        /// <param name="connections">Mappings</param>
        public DtsMappingSurfaceControlWrapper(
            Microsoft.DataTransformationServices.Design.DtsMappingSurfaceControl mappingSurfaceControl,
            System.Windows.Forms.ToolTip toolTipControl,
            string firstTableName,
            ColumnInformationList firstTableColumns,
            string secondTableName,
            ColumnInformationList secondTableColumns,
            MappingList connections)
        {
            // The surface, tooltip and both column lists are kept for the wrapper's whole life.
            // Every handler below looks columns up by name in _firstTableColumns and
            // _secondTableColumns, so these two lists must hold every column the grids can show.
            _controlMappingSurface = mappingSurfaceControl;
            _controlToolTip = toolTipControl;
            _firstTableColumns = firstTableColumns;
            _secondTableColumns = secondTableColumns;

            //
            // configure the tooltip control
            //
            _controlToolTip.UseFading = true;
            _controlToolTip.IsBalloon = false;
            _controlToolTip.ToolTipIcon = ToolTipIcon.None;

            //
            // timer that we use to avoid doing too much work when displaying tooltips;
            // it's enabled from construction and left enabled until the mapping surface is disposed
            //
            _controlTimer = new Timer();
            // The timer ticks at the tooltip's reshow delay, so tooltip text is swapped at most
            // about that often, however fast the mouse moves.
            _controlTimer.Interval = _controlToolTip.ReshowDelay;
            _controlTimer.Tick += new EventHandler(_controlTimer_Tick);
            _controlTimer.Enabled = true;
            // Tying the timer's disposal to the surface's keeps it from ticking against a tooltip
            // target whose surface is gone.
            _controlMappingSurface.Disposed += delegate { _controlTimer.Dispose(); };

            // We track the popup window that displays mouse-over column info (tooltip),
            // so we have to keep track of whether the mouse pointer is currently still
            // over the mapping surface
            _controlMappingSurface.MouseLeave += new EventHandler(_controlMappingSurface_MouseLeave);

            //
            // Load the columns
            //
            ColumnInfo[] childColumns1 = new ColumnInfo[firstTableColumns.Count];
            // Only the name is copied into the grid's column model. Names are the keys used by
            // every later lookup, by tooltip, mapping and drop alike.
            for (int i = 0; i < firstTableColumns.Count; i++)
            {
                childColumns1[i] = new ColumnInfo();
                childColumns1[i].Name = _firstTableColumns[i].Name;
            }

            ColumnInfo[] childColumns2 = new ColumnInfo[secondTableColumns.Count];
            for (int i = 0; i < secondTableColumns.Count; i++)
            {
                childColumns2[i] = new ColumnInfo();
                childColumns2[i].Name = _secondTableColumns[i].Name;
            }

            // TwoTables is set before the tables are initialised, because both tables are filled
            // straight after.
            _controlMappingSurface.TwoTables = true;
            _controlMappingSurface.InitializeFirstTable(childColumns1);
            _controlMappingSurface.InitializeSecondTable(childColumns2);

            // set the table names
            _controlMappingSurface.FirstMovableGridControl.Text = firstTableName;
            _controlMappingSurface.FirstMovableGridControl.GridLayout = MovableSizableGrid.GridLayoutCase.LeftRight;
            _controlMappingSurface.SecondMovableGridControl.Text = secondTableName;
            _controlMappingSurface.SecondMovableGridControl.GridLayout = MovableSizableGrid.GridLayoutCase.LeftRight;

            // Every add or remove on the surface, whether from the user or from this class,
            // reaches the After events through these handlers.
            _controlMappingSurface.SurfaceConnectionRemoved += new SurfaceConnectionRemovedEventHandler(
                _controlMappingSurface_SurfaceConnectionRemoved);

            _controlMappingSurface.SurfaceConnectionAdded += new SurfaceConnectionAddedEventHandler(
                _controlMappingSurface_SurfaceConnectionAdded);

            _controlMappingSurface.DeleteConnectorsEvent += new DeleteConnectorsEventHandler(
                _controlMappingSurface_DeleteConnectorsEvent);

            // The selection events keep _selectedConnections current for the delete key handler.
            _controlMappingSurface.SelectedSurfaceConnectionAdded += 
                new SelectedSurfaceConnectionAddedEventHandler(
                    _controlMappingSurface_SelectedSurfaceConnectionAdded
                );
            _controlMappingSurface.SelectedSurfaceConnectionRemoved +=
                new SelectedSurfaceConnectionRemovedEventHandler(
                    _controlMappingSurface_SelectedSurfaceConnectionRemoved
                );

            _controlMappingSurface.FirstMovableGridControl.AllowDrop = true;
            _controlMappingSurface.SecondMovableGridControl.AllowDrop = true;

            // Drag start and tooltip tracking are hooked on the inner GridControl, because HitTest
            // and GetCellString work in that control's coordinates.
            _controlMappingSurface.FirstMovableGridControl.GridControl.MouseDown +=
                new MouseEventHandler(FirstMovableGridControl_MouseDown);
            _controlMappingSurface.FirstMovableGridControl.GridControl.MouseUp +=
                new MouseEventHandler(FirstMovableGridControl_MouseUp);
            _controlMappingSurface.FirstMovableGridControl.GridControl.MouseMove +=
                new MouseEventHandler(FirstMovableGridControl_MouseMove);
            _controlMappingSurface.SecondMovableGridControl.GridControl.MouseDown +=
                new MouseEventHandler(SecondMovableGridControl_MouseDown);
            _controlMappingSurface.SecondMovableGridControl.GridControl.MouseUp +=
                new MouseEventHandler(SecondMovableGridControl_MouseUp);
            _controlMappingSurface.SecondMovableGridControl.GridControl.MouseMove +=
                new MouseEventHandler(SecondMovableGridControl_MouseMove);
            _controlMappingSurface.FirstMovableGridControl.DragOver += 
                new DragEventHandler(FirstMovableGridControl_DragOver);
            _controlMappingSurface.FirstMovableGridControl.DragDrop +=
                new DragEventHandler(FirstMovableGridControl_DragDrop);
            _controlMappingSurface.SecondMovableGridControl.GridControl.DragOver +=
                new DragEventHandler(SecondMovableGridControl_DragOver);
            _controlMappingSurface.SecondMovableGridControl.GridControl.DragDrop +=
                new DragEventHandler(SecondMovableGridControl_DragDrop);

            // create mapping
            _eventsSuspended = true;
            // Loading the initial mappings raises no Before or After events while _eventsSuspended
            // is true, so handlers only ever see changes made after construction.
            foreach (Mapping mapping in connections)
            {
                 try
                {
                    _controlMappingSurface.AddConnector(mapping.FirstColumnName, mapping.SecondColumnName);
                }
                catch (Exception e)
                {
                    // Any failure to connect a pair becomes an ArgumentException naming both
                    // columns, with the original exception kept as InnerException. The constructor
                    // then does not return, so there is no wrapper to use.
                    throw new ArgumentException(
                        "Unable to map " + mapping.FirstColumnName + " to " + mapping.SecondColumnName + ".",
                        e
                    );
                }
            }
            _eventsSuspended = false;

            // The selection list is created after the initial mappings are loaded.
            _selectedConnections = new List<SurfaceConnection>();
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // GetMappingList
        //
        /// <summary>
        /// Return the current mapping list
        /// </summary>
        /// <returns>List of mappings</returns>
        public MappingList GetMappingList()
        {
            MappingList mappings = new MappingList();

            // Connector objects are the column-name strings handed to AddConnector, so each
            // connection is turned back into full column information by name. The result is in the
            // surface's connection order. An empty surface gives an empty list.
            foreach (DtsSurfaceConnection connection in _controlMappingSurface.Connections)
            {
                ColumnInformation firstColumn =
                    _firstTableColumns[(string)connection.SourceConnectorObject];
                ColumnInformation secondColumn =
                    _secondTableColumns[(string)connection.DestinationConnectorObject];
                mappings.AddMapping(firstColumn, secondColumn);
            }

            return mappings;
        } // end of GetMappingList

        ///////////////////////////////////////////////////////////////////////
        //
        // RemoveAllMappings
        //
        /// <summary>
        /// Delete every existing mapping
        /// </summary>
        public void RemoveAllMappings()
        {
            // index moves forward only when a deletion is cancelled, because RemoveAt shifts the
            // next connection down into the same index. For example, with connections A, B, C
            // where B is vetoed: A is removed, leaving B, C at 0 and 1. B is cancelled, so index
            // becomes 1. C is removed, and the loop ends with only B left.
            int index = 0;
            // Count is read again on every pass, because both removals and cancellations change
            // how far the loop has to go.
            while (_controlMappingSurface.Connections.Count > index)
            {
                BeforeMappingEventArgs eventArgs = new BeforeMappingEventArgs(
                    _firstTableColumns[(string)_controlMappingSurface.Connections[index].SourceConnectorObject],
                    _secondTableColumns[(string)_controlMappingSurface.Connections[index].DestinationConnectorObject]
                    );
                RaiseBeforeMappingDeletedEvent(ref eventArgs);
                if (!eventArgs.Cancelled)
                {
                    // The removal goes straight to the Connections collection, so only the
                    // surface's SurfaceConnectionRemoved handler reports it afterwards.
                    _controlMappingSurface.Connections.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        } // end of RemoveAllMappings

        ///////////////////////////////////////////////////////////////////////
        //
        // AddMapping
        //
        /// <summary>
        /// Add a mapping between first column name and second column name
        /// </summary>
        /// <param name="firstTableColumnName">Column in first table</param>
        /// <param name="secondTableColumnName">Column in second table</param>
        public void AddMapping(string firstTableColumnName, string secondTableColumnName)
        {
            // The column lookups happen before the event is raised. Names missing from either list
            // therefore fail here, before any handler runs.
            BeforeMappingEventArgs eventArgs = new BeforeMappingEventArgs(
                    _firstTableColumns[firstTableColumnName],
                    _secondTableColumns[secondTableColumnName]
                    );
            RaiseBeforeMappingCreatedEvent(ref eventArgs);
            if (!eventArgs.Cancelled)
            {
                // The new connector is reported through SurfaceConnectionAdded, which raises
                // AfterMappingCreated.
                _controlMappingSurface.AddConnector(firstTableColumnName, 
                    secondTableColumnName);
            }
        } // end of AddMapping

        /////////////////////////////////////////////////////////////////
        //
        // Private Methods
        //

        /////////////////////////////////////////////////////////////////
        //
        // _controlMappingSurface_SurfaceConnectionAdded
        //
        /// <summary>
        /// Delegate called when mapping surface control add a connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void _controlMappingSurface_SurfaceConnectionAdded(
            object sender,
            SurfaceConnectionEventArgs args
            )
        {
            // The source side of a connection is always a first-table column name and the
            // destination is a second-table name, matching AddConnector's argument order.
            AfterMappingEventArgs eventArgs = new AfterMappingEventArgs(
                    _firstTableColumns[(string)args.Connection.SourceConnectorObject],
                    _secondTableColumns[(string)args.Connection.DestinationConnectorObject]
                    );
            RaiseAfterMappingCreatedEvent(eventArgs);
        } // end of _controlMappingSurface_SurfaceConnectionAdded

        /////////////////////////////////////////////////////////////////
        //
        // _controlMappingSurface_SurfaceConnectionRemoved
        //
        /// <summary>
        /// Delegate called when the mapping surface control removes a connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void _controlMappingSurface_SurfaceConnectionRemoved(
            object sender,
            SurfaceConnectionEventArgs args)
        {
            // The connection has already left the surface at this point, so AfterMappingDeleted
            // cannot veto it.
            AfterMappingEventArgs eventArgs = new AfterMappingEventArgs(
                    _firstTableColumns[(string)args.Connection.SourceConnectorObject],
                    _secondTableColumns[(string)args.Connection.DestinationConnectorObject]
                    );
            RaiseAfterMappingDeletedEvent(eventArgs);
        } // end of _controlMappingSurface_SurfaceConnectionRemoved

        /////////////////////////////////////////////////////////////////
        //
        // _controlMappingSurface_SelectedSurfaceConnectionRemoved
        //
        /// <summary>
        /// Delegate that removes a connection from the list of selected connections
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void _controlMappingSurface_SelectedSurfaceConnectionRemoved(
            object sender,
            SurfaceConnectionEventArgs args)
        {
            _selectedConnections.Remove(args.Connection);
        } // end of _controlMappingSurface_SelectedSurfaceConnectionRemoved

        /////////////////////////////////////////////////////////////////
        //
        // _controlMappingSurface_SelectedSurfaceConnectionAdded
        //
        /// <summary>
        /// Delegate that adds a connection to the list of selected connections
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void _controlMappingSurface_SelectedSurfaceConnectionAdded(
            object sender,
            SurfaceConnectionEventArgs args
            )
        {
            _selectedConnections.Add(args.Connection);
        } // end of _controlMappingSurface_SelectedSurfaceConnectionAdded

        /////////////////////////////////////////////////////////////////
        //
        // _controlMappingSurface_DeleteConnectorsEvent
        //
        /// <summary>
        /// Delegate that responds to the user pressing the delete key by
        /// checking whether deleting the selected connections is allowed,
        /// and cancelling the action if it isn't.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void _controlMappingSurface_DeleteConnectorsEvent(
            object sender,
            DeleteConnectorsEventArgs args
            )
        {
            // The delete key removes every selected connection in one action, so each selected
            // mapping is offered to BeforeMappingDeleted first. The first handler that cancels
            // sets CancelAction, which stops the whole delete, and the remaining selected mappings
            // are not asked about. With an empty selection nothing is raised and the delete goes
            // ahead.
            foreach (SurfaceConnection connection in _selectedConnections)
            {
                BeforeMappingEventArgs eventArgs
                    = new BeforeMappingEventArgs(
                    _firstTableColumns[(string)connection.SourceConnectorObject],
                    _secondTableColumns[(string)connection.DestinationConnectorObject]
                    );
                RaiseBeforeMappingDeletedEvent(ref eventArgs);
                if (eventArgs.Cancelled)
                {
                    // Cancelling one mapping cancels the deletion of all the selected ones;
                    // nothing is partially deleted.
                    args.CancelAction = true;
                    break;
                }
            }
        } // end of _controlMappingSurface_DeleteConnectorsEvent
                
        /////////////////////////////////////////////////////////////////
        //
        // _controlMappingSurface_MouseLeave
        //
        /// <summary>
        /// Forget the control the tooltip was shown over
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _controlMappingSurface_MouseLeave(object sender, EventArgs e)
        {
            // Clearing the control stops the timer from updating the tooltip. It also makes the
            // next hover over either grid count as new, because the reference comparison in
            // MouseMove then differs.
            _toolTipOverControl = null;
        } // end of _controlMappingSurface_MouseLeave

        /////////////////////////////////////////////////////////////////
        //
        // _controlTimer_Tick
        //
        /// <summary>
        /// Check whether we need to set up a new tooltip after the timer ticks.
        /// We do this to reduce flashing tooltips that we would otherwise have
        /// as the cursor hovers over a row and column in the grids.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _controlTimer_Tick(object sender, EventArgs e)
        {
            // Nothing is updated while the pointer is outside the surface (_toolTipOverControl is
            // null) or while the tooltip is inactive.
            if (_toolTipOverControl != null
            && _controlToolTip.Active)
            {
                // The tooltip is reassigned only when the title or text really differs. Setting
                // the same text on every tick or mouse move would make it flicker.
                if ((_toolTipTitle != _controlToolTip.ToolTipTitle)
                || (_toolTipContents != _controlToolTip.GetToolTip(_toolTipOverControl)))
                {
                    // Title and text are set together, so the title always belongs to the row
                    // whose text is shown.
                    _controlToolTip.ToolTipTitle = _toolTipTitle;
                    _controlToolTip.SetToolTip(_toolTipOverControl, _toolTipContents);
                }
            }
        } // end of _controlTimer_Tick

        /////////////////////////////////////////////////////////////////
        //
        // FirstMovableGridControl_MouseDown
        //
        /// <summary>
        /// Record where a possible drag starts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FirstMovableGridControl_MouseDown(object sender, MouseEventArgs e)
        {
            // The press point is kept in grid client coordinates. MouseMove compares against it to
            // measure the drag distance, and hit tests it to find the dragged row.
            _dragStartedAt = e.Location;
        } // end of FirstMovableGridControl_MouseDown

        /////////////////////////////////////////////////////////////////
        //
        // FirstMovableGridControl_MouseUp
        //
        /// <summary>
        /// Reset the drag start point
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FirstMovableGridControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Point.Empty means "no button press in progress", so a move without a press never
            // starts a drag.
            _dragStartedAt = Point.Empty;
        } // end of FirstMovableGridControl_MouseUp

        /////////////////////////////////////////////////////////////////
        //
        // FirstMovableGridControl_MouseMove
        //
        /// <summary>
        /// Grid mouse move; we use this event to determine whether and
        /// when to initiate a drag-drop for new mapping creation from the
        /// first grid to the second grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FirstMovableGridControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Every move is hit tested for the tooltip, whether or not a button is down.
            HitTestInfo hitInfo = _controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(
                e.X,
                e.Y
                );
            // A negative row index means the pointer is not on a data row, so the tooltip data
            // keeps its last values.
            if (hitInfo.RowIndex >= 0)
            {
                // Tooltip data is rebuilt only when the row or the grid under the pointer changes.
                // This keeps BuildDescription from running on every pixel of movement within one
                // row.
                if (hitInfo.RowIndex != _toolTipRowIndex
                || !object.ReferenceEquals(_toolTipOverControl, sender))
                {
                    _toolTipOverControl = (Control)sender;
                    _toolTipRowIndex = hitInfo.RowIndex;
                    string columnName = _controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                        (int)hitInfo.RowIndex,
                        _controlMappingSurface.FirstMovableGridControl.ColumnNameIndex
                        );
                    // The name shown in the grid cell is the key into the column list, so the cell
                    // text must match a ColumnInformation name.
                    ColumnInformation column = this._firstTableColumns[columnName];
                    _toolTipTitle = column.Name;
                    // Only the stored fields are written here. The timer tick is what pushes them
                    // to the tooltip.
                    _toolTipContents = SSISUtility.DataTypeInformation.BuildDescription(column.DataType,
                        column.Length,
                        column.Scale,
                        column.Precision,
                        column.CodePage);
                }
            }

            // The button is tested as a flag, so a drag can start while other buttons are held
            // too.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
             {
                 Size dragSize = new Size(
                         Math.Abs(_dragStartedAt.X - e.X),
                         Math.Abs(_dragStartedAt.Y - e.Y)
                         );

                 // user pressed left mouse button and mouse moved some, so
                 // check if they are trying to drag
                 if (_dragStartedAt != Point.Empty)
                 {
                     // A drag starts only after the pointer has moved more than half the system
                     // drag rectangle on either axis. With a 4 by 4 DragSize, a move of 3 pixels
                     // sideways starts it and a move of 2 does not. Integer division rounds odd
                     // sizes down, so a width of 5 also needs more than 2 pixels.
                     if (dragSize.Width > (SystemInformation.DragSize.Width / 2)
                        || dragSize.Height > (SystemInformation.DragSize.Height / 2))
                     {
                        // The hit test uses the mouse-down point, not the current one, so the
                        // dragged column is the row the press started on even after the pointer
                        // has moved off it.
                        hitInfo = _controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(
                            _dragStartedAt.X,
                            _dragStartedAt.Y
                            );
                        if (hitInfo.RowIndex >= 0)
                        {
                            _dragStartedFrom = _controlMappingSurface.FirstMovableGridControl;
                            string columnName = _controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                                (int)hitInfo.RowIndex,
                                _controlMappingSurface.FirstMovableGridControl.ColumnNameIndex
                                );
                            // Only the column name travels as drag data, with Link as the sole
                            // allowed effect. The DragOver and DragDrop handlers accept exactly
                            // that: string data and a Link effect.
                            _controlMappingSurface.FirstMovableGridControl.DoDragDrop(columnName, DragDropEffects.Link);
                         }
                    }
                 }
            }
        } // end of FirstMovableGridControl_MouseMove 

        /////////////////////////////////////////////////////////////////
        //
        // FirstMovableGridControl_DragOver
        //
        /// <summary>
        /// Handle drag-drop to first grid: user has moved the mouse over the
        /// the grid while holding down the mouse button and so now we decide if the
        /// drop is acceptable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FirstMovableGridControl_DragOver(object sender, DragEventArgs e)
        {
            // A drop back onto the grid the drag started from is refused, so a mapping always
            // joins one column from each table.
            if (sender == this._dragStartedFrom)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only string payloads, meaning column names from the other grid, can become mappings.
            if (!e.Data.GetDataPresent(typeof(string)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Link;
        } // end of FirstMovableGridControl_DragOver

        /////////////////////////////////////////////////////////////////
        //
        // FirstMovableGridControl_DragDrop
        //
        /// <summary>
        /// Drag and drop to the first grid has finished: figure out which column
        /// was the drop source and which column was the drop destination;
        /// remove conflicting mappings and create the new mapping, raising
        /// the events that allow these actions to be cancelled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FirstMovableGridControl_DragDrop(object sender, DragEventArgs e)
        {
            // The payload type and the Link effect are checked again, because DragDrop also
            // arrives for drags from outside that DragOver may not have judged the same way.
            if (e.Data.GetDataPresent(typeof(string)))
            {
                if (e.Effect == DragDropEffects.Link)
                {
                    // DragEventArgs X and Y are screen coordinates, so they are converted to
                    // client coordinates before the grid hit test.
                    Point dropPoint = this._controlMappingSurface.FirstMovableGridControl.PointToClient(
                        new Point(e.X, e.Y));
                    HitTestInfo hitInfo = this._controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(
                        dropPoint.X,
                        dropPoint.Y
                        );
                    // A drop outside any data row creates nothing.
                    if (hitInfo.RowIndex >= 0)
                    {
                        // The drag payload is the column name from the other grid. A drop here
                        // therefore pairs that second-table name with the first-table row under
                        // the cursor.
                        string secondColumnName = (string)e.Data.GetData(typeof(string));
                        string firstColumnName = this._controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                            (int)hitInfo.RowIndex,
                            this._controlMappingSurface.FirstMovableGridControl.ColumnNameIndex);

                        // These arguments carry the pair about to be created. The same object is
                        // passed to each deletion and creation event in turn, and its Cancelled
                        // flag decides every later step.
                        BeforeMappingEventArgs eventArgs = new BeforeMappingEventArgs(
                            this._firstTableColumns[firstColumnName],
                            this._secondTableColumns[secondColumnName]
                            );

                        // The drop makes the mapping one-to-one in three steps. First, any mapping
                        // already leaving this first-table column is removed. Then any mapping
                        // already arriving at the second-table column is removed. Only then is the
                        // new mapping created. A cancel at any step stops the later steps, but a
                        // deletion already done in an earlier step stays done.
                        foreach (DtsSurfaceConnection connection in this._controlMappingSurface.Connections)
                        {
                            if ((object)connection.SourceConnectorControl == this._controlMappingSurface.FirstMovableGridControl
                            &&  (string)connection.SourceConnectorObject == firstColumnName)
                            {
                                RaiseBeforeMappingDeletedEvent(ref eventArgs);
                                if (eventArgs.Cancelled)
                                {
                                    break;
                                }

                                // Leaving right after the delete keeps the foreach from going on
                                // over the Connections collection it has just changed. Only the
                                // first matching connection is handled.
                                this._controlMappingSurface.DeleteConnectors((string)connection.SourceConnectorObject);
                                break;
                            }
                        }

                        if (!eventArgs.Cancelled)
                        {
                            // The connection list is enumerated again here because the first step
                            // may have removed an entry from it.
                            foreach (DtsSurfaceConnection connection in this._controlMappingSurface.Connections)
                            {
                                if ((object)connection.DestinationConnectorControl == this._controlMappingSurface.SecondMovableGridControl
                                &&  (string)connection.DestinationConnectorObject == secondColumnName)
                                {
                                    RaiseBeforeMappingDeletedEvent(ref eventArgs);
                                    if (eventArgs.Cancelled)
                                    {
                                        break;
                                    }

                                    // DeleteConnectors is keyed by the source (first table) column
                                    // name, so the name passed is the source of the connection
                                    // that ends at secondColumnName.
                                    this._controlMappingSurface.DeleteConnectors((string)connection.SourceConnectorObject);
                                    break;
                                }
                            }
                        }

                        // eventArgs is shared by all three steps, so a cancel from either deletion
                        // handler also blocks the creation.
                        if (!eventArgs.Cancelled)
                        {
                            RaiseBeforeMappingCreatedEvent(ref eventArgs);
                            if (!eventArgs.Cancelled)
                            {
                                this._controlMappingSurface.AddConnector(firstColumnName, secondColumnName);
                            }
                        }
                    }
                }
            } // end of if we can accept this drop
        } // end of FirstMovableGridControl_DragDrop
        
        /////////////////////////////////////////////////////////////////
        //
        // SecondMovableGridControl_MouseDown
        //
        /// <summary>
        /// Record where a possible drag starts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SecondMovableGridControl_MouseDown(object sender, MouseEventArgs e)
        {
            // The press point is kept in grid client coordinates for the drag distance test.
            _dragStartedAt = new Point(e.X, e.Y);
        } // end of SecondMovableGridControl_MouseDown

        /////////////////////////////////////////////////////////////////
        //
        // SecondMovableGridControl_MouseUp
        //
        /// <summary>
        /// Reset the drag start point
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SecondMovableGridControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Point.Empty marks that no press is in progress, so later moves will not start a
            // drag.
            _dragStartedAt = Point.Empty;
        } // end of SecondMovableGridControl_MouseUp

        /////////////////////////////////////////////////////////////////
        //
        // SecondMovableGridControl_MouseMove
        //
        /// <summary>
        /// Grid mouse move; we use this event to determine whether and
        /// when to initiate a drag-drop for new mapping creation from the
        /// second grid to the first grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SecondMovableGridControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Every move is hit tested for the tooltip, the same way as on the first grid.
            HitTestInfo hitInfo = _controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(
                e.X,
                e.Y
                );
            if (hitInfo.RowIndex >= 0)
            {
                // The row and grid comparison spares the description from being rebuilt while the
                // pointer stays on the same row.
                if (hitInfo.RowIndex != _toolTipRowIndex
                || !object.ReferenceEquals(_toolTipOverControl, sender))
                {
                    _toolTipOverControl = (Control)sender;
                    _toolTipRowIndex = hitInfo.RowIndex;
                    string columnName = _controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                        (int)hitInfo.RowIndex,
                        _controlMappingSurface.SecondMovableGridControl.ColumnNameIndex
                        );
                    // The cell text is the key into the second table's column list.
                    ColumnInformation column = this._secondTableColumns[columnName];
                    _toolTipTitle = column.Name;
                    _toolTipContents = SSISUtility.DataTypeInformation.BuildDescription(column.DataType,
                        column.Length,
                        column.Scale,
                        column.Precision,
                        column.CodePage);
                }
            }

            // The left button is tested as a flag among the pressed buttons.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
             {
                 Size dragSize = new Size(
                         Math.Abs(_dragStartedAt.X - e.X),
                         Math.Abs(_dragStartedAt.Y - e.Y)
                         );

                 // user pressed left mouse button and mouse moved some, so
                 // check if they are trying to drag
                 if (_dragStartedAt != Point.Empty)
                 {
                     // The threshold is half of SystemInformation.DragSize on either axis. For
                     // example, a 4 by 4 size needs a move of more than 2 pixels.
                     if (dragSize.Width > (SystemInformation.DragSize.Width / 2)
                        || dragSize.Height > (SystemInformation.DragSize.Height / 2))
                     {
                         // The row is taken from where the button went down, not from the current
                         // pointer position.
                         hitInfo = this._controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(
                            _dragStartedAt.X,
                            _dragStartedAt.Y
                            );
                        if (hitInfo.RowIndex >= 0)
                        {
                            this._dragStartedFrom = _controlMappingSurface.SecondMovableGridControl.GridControl;
                            string columnName = _controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                                (int)hitInfo.RowIndex,
                                _controlMappingSurface.SecondMovableGridControl.ColumnNameIndex
                                );
                            // The payload is the second-table column name, which the first grid's
                            // DragDrop reads as the mapping's second column.
                            _controlMappingSurface.SecondMovableGridControl.DoDragDrop(columnName, DragDropEffects.Link);
                         }
                    }
                 }
            }
        } // end of SecondMovableGridControl_MouseMove 

        /////////////////////////////////////////////////////////////////
        //
        // SecondMovableGridControl_DragOver
        //
        /// <summary>
        /// Handle drag-drop to second grid: user has moved the mouse over the
        /// the grid while holding down the mouse button and so now we decide if the
        /// drop is acceptable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SecondMovableGridControl_DragOver(object sender, DragEventArgs e)
        {
            // A drop onto the grid the drag came from is refused.
            if (sender == this._dragStartedFrom)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Only string payloads carrying a column name are accepted.
            if (!e.Data.GetDataPresent(typeof(string)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Link;
        } // end of SecondMovableGridControl_DragOver

        /////////////////////////////////////////////////////////////////
        //
        // SecondMovableGridControl_DragDrop
        //
        /// <summary>
        /// Drag and drop to the second grid has finished: figure out which column
        /// was the drop source and which column was the drop destination;
        /// remove conflicting mappings and create the new mapping, raising
        /// the events that allow these actions to be cancelled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SecondMovableGridControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(string)))
            {
                if (e.Effect == DragDropEffects.Link)
                {
                    // Screen coordinates from DragEventArgs are converted to client coordinates
                    // before hit testing the grid.
                    Point dropPoint = _controlMappingSurface.SecondMovableGridControl.PointToClient(
                        new Point(e.X, e.Y));
                    HitTestInfo hitInfo = _controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(
                        dropPoint.X,
                        dropPoint.Y
                        );
                    if (hitInfo.RowIndex >= 0)
                    {
                        // The payload is the first-table column name placed by the first grid's
                        // DoDragDrop.
                        string firstColumnName = (string)e.Data.GetData(typeof(string));
                        string secondColumnName = _controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                            (int)hitInfo.RowIndex,
                            _controlMappingSurface.SecondMovableGridControl.ColumnNameIndex);

                        BeforeMappingEventArgs eventArgs = new BeforeMappingEventArgs(
                            _firstTableColumns[firstColumnName],
                            _secondTableColumns[secondColumnName]
                            );

                        // This is the same three-step order as the drop on the first grid, with
                        // the roles swapped: the dragged payload is the first-table name, and the
                        // row under the drop is the second-table name.
                        foreach (DtsSurfaceConnection connection in _controlMappingSurface.Connections)
                        {
                            if ((object)connection.SourceConnectorControl == _controlMappingSurface.FirstMovableGridControl
                            && (string)connection.SourceConnectorObject == firstColumnName)
                            {
                                RaiseBeforeMappingDeletedEvent(ref eventArgs);
                                if (eventArgs.Cancelled)
                                {
                                    break;
                                }

                                // The matched connection's source is firstColumnName, so deleting
                                // by that name removes it.
                                _controlMappingSurface.DeleteConnectors(firstColumnName);
                                break;
                            }
                        }

                        if (!eventArgs.Cancelled)
                        {
                            foreach (DtsSurfaceConnection connection in _controlMappingSurface.Connections)
                            {
                                if ((object)connection.DestinationConnectorControl == _controlMappingSurface.SecondMovableGridControl
                                && (string)connection.DestinationConnectorObject == secondColumnName)
                                {
                                    RaiseBeforeMappingDeletedEvent(ref eventArgs);
                                    if (eventArgs.Cancelled)
                                    {
                                        break;
                                    }

                                    // Deletion is keyed by the source column, so the first-table
                                    // name of the connection that ends at secondColumnName is
                                    // passed.
                                    _controlMappingSurface.DeleteConnectors(
                                        (string)connection.SourceConnectorObject);
                                    break;
                                }
                            }
                        }

                        if (!eventArgs.Cancelled)
                        {
                            RaiseBeforeMappingCreatedEvent(ref eventArgs);
                            if (!eventArgs.Cancelled)
                            {
                                _controlMappingSurface.AddConnector(firstColumnName, secondColumnName);
                            }
                        }
                    }
                }
            } // end of if we can accept this drop
        } // end of SecondMovableGridControl_DragDrop

        // disable events
        public void SuspendEvents()
        {
            // While suspended, the Raise methods call no handler, including the Before events that
            // could cancel a change.
            _eventsSuspended = true;
        } // end of SuspendEvents

        // enable events
        public void ResumeEvents()
        {
            // Changes made while suspended are not reported afterwards.
            _eventsSuspended = false;
        } // end of ResumeEvents

        /////////////////////////////////////////////////////////////////
        //
        // RaiseBeforeMappingCreatedEvent
        //
        /// <summary>
        /// Raise the BeforeMappingCreated event
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void RaiseBeforeMappingCreatedEvent(
            ref BeforeMappingEventArgs e
            )
        {
            // A handler exception breaks into an attached debugger, then is rethrown with "throw;"
            // so the original stack trace survives. The user action that raised the event then
            // stops there.
            try
            {
                // When events are suspended or nobody subscribes, e keeps whatever Cancelled value
                // it was created with.
                if (!this._eventsSuspended
                &&  mBeforeMappingCreated != null)
                {
                    // e is passed by ref, so a handler may replace the argument object itself.
                    // Callers read Cancelled from whatever object comes back.
                    mBeforeMappingCreated(_controlMappingSurface, ref e);
                }
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                throw;
            }
        } // end RaiseBeforeMappingCreatedEvent

        /////////////////////////////////////////////////////////////////
        //
        // RaiseBeforeMappingDeletedEvent
        //
        /// <summary>
        /// Raise the BeforeMappingDeleted event
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void RaiseBeforeMappingDeletedEvent(ref BeforeMappingEventArgs e)
        {
            // This follows the same rules as the creation event: skipped while suspended, debugger
            // break, then rethrow.
            try
            {
                if (!this._eventsSuspended
                &&  mBeforeMappingDeleted != null)
                {
                    mBeforeMappingDeleted(_controlMappingSurface, ref e);
                }
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                throw;
            }
        } // end RaiseBeforeMappingDeletedEvent

        /////////////////////////////////////////////////////////////////
        //
        // RaiseAfterMappingCreatedEvent
        //
        /// <summary>
        /// Raise the AfterMappingCreated event
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void RaiseAfterMappingCreatedEvent(AfterMappingEventArgs e)
        {
            // After events are notification only. A handler exception still propagates, once the
            // debugger has had a chance to break.
            try
            {
                if (!this._eventsSuspended
                &&  mAfterMappingCreated != null)
                {
                    mAfterMappingCreated(_controlMappingSurface, e);
                }
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                throw;
            }
        } // end RaiseAfterMappingCreatedEvent

        /////////////////////////////////////////////////////////////////
        //
        // RaiseAfterMappingDeletedEvent
        //
        /// <summary>
        /// Raise the AfterMappingDeleted event
        /// </summary>
        /// <param name="e">Event argument</param>
        protected virtual void RaiseAfterMappingDeletedEvent(AfterMappingEventArgs e)
        {
            // This is raised from SurfaceConnectionRemoved after the connection is already gone. A
            // handler exception cannot bring it back.
            try
            {
                if (!this._eventsSuspended
                &&  mAfterMappingDeleted != null)
                {
                    mAfterMappingDeleted(_controlMappingSurface, e);
                }
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                throw;
            }
        } // end RaiseAfterMappingDeletedEvent

        /////////////////////////////////////////////////////////////////
        //
        // Mapping struct
        //
        /// <summary>
        /// structure to hold columns referenced by a mapping
        /// </summary>
        public struct Mapping
        {
            /// <summary>
            /// Both columns are held as given. The name properties read through them, so a Mapping
            /// built with a null column fails on first use.
            /// </summary>
            ColumnInformation _firstColumn;
            ColumnInformation _secondColumn;

            public Mapping(ColumnInformation firstColumn, ColumnInformation secondColumn)
            {
                _firstColumn = firstColumn;
                _secondColumn = secondColumn;
            } // end Mapping

            public string FirstColumnName
            {
                get
                {
                    return _firstColumn.Name;
                }
            } // end FirstColumnName

            public string SecondColumnName
            {
                get
                {
                    return _secondColumn.Name;
                }
            } // end SecondColumnName

            public ColumnInformation SecondColumnInformation
            {
                get
                {
                    return _secondColumn;
                }
            } // end SecondColumnInformation

            /// <summary>
            /// The output shows each name with its lineage ID, for example "Id (12) &lt;-&gt;
            /// CustomerId (34)".
            /// </summary>
            public override string ToString()
            {
                return _firstColumn.Name + " (" + _firstColumn.LineageID.ToString()
                    + ") <-> " + _secondColumn.Name + " (" + _secondColumn.LineageID.ToString()
                    + ")";
            } // end ToString
        } // end struct Mapping

        /////////////////////////////////////////////////////////////////
        //
        // MappingList class
        //
        /// <summary>
        /// Custom List that wraps the standard .NET Generic List but provides
        /// a more competent ToString method
        /// </summary>
        public class MappingList : List<Mapping>
        {
            /////////////////////////////////////////////////////////////////
            //
            // AddMapping
            //
            /// <summary>
            /// Constructs a mapper out of two columns and then adds it to
            /// the list
            /// </summary>
            /// <param name="firstColumn">Column information for first column</param>
            /// <param name="secondColumn">Column information for second column</param>
            public void AddMapping(ColumnInformation firstColumn, ColumnInformation secondColumn)
            {
                // Duplicates are not checked; the same pair can appear more than once.
                Mapping mapper = new Mapping(firstColumn, secondColumn);
                Add(mapper);
            } // end of AddMapping

            /////////////////////////////////////////////////////////////////
            //
            // ToString
            //
            /// <summary>
            /// To string method that provides more information
            /// </summary>
            /// <returns>String version of the list</returns>
            public override string ToString()
            {
                // Only the item count is reported, for example "3 items", not the individual
                // mappings.
                return Count.ToString() + " items";
            }
        } // end of class MappingList

    } // end of class DtsMappingSurfaceControlWrapper
} // end namespace DalnoLin.SSIS
