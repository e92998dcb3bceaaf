/*
 * Wraps a two-table DtsMappingSurfaceControl so callers can pair columns of two
 * ColumnInformationList tables, by drag and drop or in code, and read the pairs back as a
 * MappingList. The constructor fills both grids from the column lists by name, wires the mouse,
 * drag, selection and connection handlers, and adds any starting pairs with the wrapper's events
 * suspended. Adds and removes made by AddMapping, RemoveAllMappings, the drop handlers and the
 * surface's delete request first raise a Before event whose Cancelled flag can stop them, and the
 * surface's own connection callbacks raise the After events. Mouse moves cache a tooltip title and
 * data-type description for the row under the pointer, and a timer copies that cache into the
 * shared ToolTip. One _eventsSuspended flag, set by the constructor and by
 * SuspendEvents/ResumeEvents, silences all four events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.DataWarehouse.Controls;
using Microsoft.DataTransformationServices.Design;

using SSISUtility;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Keeps no column data beyond the two lists passed in; the surface's connector objects are the
    /// column Name strings, and every lookup back into _firstTableColumns or _secondTableColumns
    /// goes through those names.
    /// </summary>
    public class DtsMappingSurfaceControlWrapper
    {
        #region Events

        /// <summary>
        /// Before-handlers get the args by reference; after the raise, callers read args.Cancelled
        /// to decide whether to carry out the add or delete.
        /// </summary>
        public delegate void BeforeMappingEventHandler(object sender, ref BeforeMappingEventArgs e);
        private event BeforeMappingEventHandler BeforeMappingCreatedEvent;
        /// <summary>
        /// Public add/remove forward to the private event field, which the Raise methods invoke
        /// directly; the other three events follow the same pattern.
        /// </summary>
        public event BeforeMappingEventHandler BeforeMappingCreated
        {
            add { BeforeMappingCreatedEvent += value; }
            remove { BeforeMappingCreatedEvent -= value; }
        }
        private event BeforeMappingEventHandler BeforeMappingDeletedEvent;
        public event BeforeMappingEventHandler BeforeMappingDeleted
        {
            add { BeforeMappingDeletedEvent += value; }
            remove { BeforeMappingDeletedEvent -= value; }
        }

        /// <summary>
        /// After-handlers get plain args because the change has already been made on the surface.
        /// </summary>
        public delegate void AfterMappingEventHandler(object sender, AfterMappingEventArgs e);
        private event AfterMappingEventHandler AfterMappingCreatedEvent;
        public event AfterMappingEventHandler AfterMappingCreated
        {
            add { AfterMappingCreatedEvent += value; }
            remove { AfterMappingCreatedEvent -= value; }
        }
        private event AfterMappingEventHandler AfterMappingDeletedEvent;
        public event AfterMappingEventHandler AfterMappingDeleted
        {
            add { AfterMappingDeletedEvent += value; }
            remove { AfterMappingDeletedEvent -= value; }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// The wrapped surface; it is also the sender passed to every raised event, not this
        /// wrapper.
        /// </summary>
        private Microsoft.DataTransformationServices.Design.DtsMappingSurfaceControl _controlMappingSurface;
        private ToolTip _controlToolTip;
        /// <summary>
        /// Polls at the ToolTip's ReshowDelay to push the cached tooltip text, and is disposed
        /// together with the surface.
        /// </summary>
        private Timer _controlTimer;

        /// <summary>
        /// Looked up by column name to turn surface connector strings back into ColumnInformation
        /// for event args and GetMappingList.
        /// </summary>
        private ColumnInformationList _firstTableColumns;
        private ColumnInformationList _secondTableColumns;

        /// <summary>
        /// Client point of the last mouse press in either grid, reset to Point.Empty on release;
        /// Point.Empty stands for no press in progress, so a press exactly at (0,0) does not start
        /// a drag.
        /// </summary>
        private Point _dragStartedAt;
        /// <summary>
        /// Set when a drag begins so DragOver can refuse a drop back onto the control the drag came
        /// from.
        /// </summary>
        private Control _dragStartedFrom;

        /// <summary>
        /// Tooltip cache: the control and row the pointer was last over, plus the title and
        /// description built for that row. Mouse moves write it and the timer tick reads it.
        /// </summary>
        private Control _toolTipOverControl;
        private Int64 _toolTipRowIndex;
        private String _toolTipTitle;
        private String _toolTipContents;

        /// <summary>
        /// When true, each of the four Raise methods skips its handlers.
        /// </summary>
        private Boolean _eventsSuspended;

        /// <summary>
        /// Mirrors the connections the surface reports as selected, so DeleteConnectorsEvent can
        /// ask about each one before the surface deletes them.
        /// </summary>
        private List<Microsoft.DataWarehouse.Controls.SurfaceConnection> _selectedConnections;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a mapping surface that will pair columns between the two mapping grids
        /// </summary>
        /// <param name="mappingSurfaceControl">
        /// Control that will display the columns beside eachother and allow the user to map
        /// certain columns together
        /// </param>
        /// <param name="toolTipControl">
        /// Control to display additional information about the columns represented by each row
        /// </param>
        /// <param name="firstTableName">Name of the first table of columns</param>
        /// <param name="firstTableColumns">List of columns that will appear in the first table of columns</param>
        /// <param name="secondTableName">Name of the second table of columns</param>
        /// <param name="secondTableColumns">List of columns that will appear in the second table of columns</param>
        /// <param name="connections">List of column pairings to link in the surface (optional)</param>
        public DtsMappingSurfaceControlWrapper(DtsMappingSurfaceControl mappingSurfaceControl, ToolTip toolTipControl, String firstTableName, ColumnInformationList firstTableColumns, String secondTableName, ColumnInformationList secondTableColumns, MappingList connections)
        {
            _controlMappingSurface = mappingSurfaceControl;
            _controlToolTip = toolTipControl;

            _firstTableColumns = firstTableColumns;
            _secondTableColumns = secondTableColumns;

            // The ToolTip is supplied by the caller and its display style is overwritten here.
            _controlToolTip.UseFading = true;
            _controlToolTip.IsBalloon = false;
            _controlToolTip.ToolTipIcon = ToolTipIcon.None;

            // The interval is read from ReshowDelay once, at construction; later changes to
            // ReshowDelay do not change it.
            _controlTimer = new Timer();
            _controlTimer.Interval = _controlToolTip.ReshowDelay;
            _controlTimer.Tick += new EventHandler(_controlTimer_Tick);
            _controlTimer.Enabled = true;
            // The timer belongs to no form, so it is disposed when the surface is.
            _controlMappingSurface.Disposed += delegate { _controlTimer.Dispose(); };
            _controlMappingSurface.MouseLeave += new EventHandler(_controlMappingSurface_MouseLeave);

            // Each grid gets one ColumnInfo per column carrying only the Name, in list order;
            // these names are what AddConnector receives and what connector objects are later cast
            // back to.
            ColumnInfo[] firstTableInformation = new ColumnInfo[firstTableColumns.Count];
            for (Int16 intStep = 0; intStep < firstTableColumns.Count; intStep++)
            {
                firstTableInformation[intStep] = new ColumnInfo();
                firstTableInformation[intStep].Name = _firstTableColumns[intStep].Name;
            }
            ColumnInfo[] secondTableInformation = new ColumnInfo[secondTableColumns.Count];
            for (Int16 intStep = 0; intStep < secondTableColumns.Count; intStep++)
            {
                secondTableInformation[intStep] = new ColumnInfo();
                secondTableInformation[intStep].Name = _secondTableColumns[intStep].Name;
            }
            _controlMappingSurface.TwoTables = true;
            _controlMappingSurface.InitializeFirstTable(firstTableInformation);
            _controlMappingSurface.InitializeSecondTable(secondTableInformation);

            _controlMappingSurface.FirstMovableGridControl.Text = firstTableName;
            _controlMappingSurface.FirstMovableGridControl.GridLayout = Microsoft.DataTransformationServices.Design.MovableSizableGrid.GridLayoutCase.ShowAll;
            _controlMappingSurface.SecondMovableGridControl.Text = secondTableName;
            _controlMappingSurface.SecondMovableGridControl.GridLayout = Microsoft.DataTransformationServices.Design.MovableSizableGrid.GridLayoutCase.ShowAll;

            // Connection add/remove callbacks feed the After events, the selection callbacks
            // maintain _selectedConnections, and DeleteConnectorsEvent lets Before-deleted
            // handlers cancel a delete the surface requests.
            _controlMappingSurface.SurfaceConnectionRemoved += new Microsoft.DataWarehouse.Controls.SurfaceConnectionRemovedEventHandler(_controlMappingSurface_SurfaceConnectionRemoved);
            _controlMappingSurface.SurfaceConnectionAdded += new Microsoft.DataWarehouse.Controls.SurfaceConnectionAddedEventHandler(_controlMappingSurface_SurfaceConnectionAdded);
            _controlMappingSurface.DeleteConnectorsEvent += new Microsoft.DataTransformationServices.Design.DeleteConnectorsEventHandler(_controlMappingSurface_DeleteConnectorsEvent);
            _controlMappingSurface.SelectedSurfaceConnectionAdded += new Microsoft.DataWarehouse.Controls.SelectedSurfaceConnectionAddedEventHandler(_controlMappingSurface_SelectedSurfaceConnectionAdded);
            _controlMappingSurface.SelectedSurfaceConnectionRemoved += new Microsoft.DataWarehouse.Controls.SelectedSurfaceConnectionRemovedEventHandler(_controlMappingSurface_SelectedSurfaceConnectionRemoved);

            // Mouse handlers sit on each inner GridControl, where hit tests are taken. The first
            // grid's drag handlers are on the movable grid control and the second's on its inner
            // GridControl, matching the control each MouseMove stores in _dragStartedFrom, so keep
            // the two in step when changing either.
            _controlMappingSurface.FirstMovableGridControl.AllowDrop = true;
            _controlMappingSurface.SecondMovableGridControl.AllowDrop = true;
            _controlMappingSurface.FirstMovableGridControl.GridControl.MouseDown += new MouseEventHandler(FirstMovableGridControl_MouseDown);
            _controlMappingSurface.FirstMovableGridControl.GridControl.MouseUp += new MouseEventHandler(FirstMovableGridControl_MouseUp);
            _controlMappingSurface.FirstMovableGridControl.GridControl.MouseMove += new MouseEventHandler(FirstMovableGridControl_MouseMove);
            _controlMappingSurface.SecondMovableGridControl.GridControl.MouseDown += new MouseEventHandler(SecondMovableGridControl_MouseDown);
            _controlMappingSurface.SecondMovableGridControl.GridControl.MouseUp += new MouseEventHandler(SecondMovableGridControl_MouseUp);
            _controlMappingSurface.SecondMovableGridControl.GridControl.MouseMove += new MouseEventHandler(SecondMovableGridControl_MouseMove);
            _controlMappingSurface.FirstMovableGridControl.DragOver += new DragEventHandler(FirstMovableGridControl_DragOver);
            _controlMappingSurface.FirstMovableGridControl.DragDrop += new DragEventHandler(FirstMovableGridControl_DragDrop);
            _controlMappingSurface.SecondMovableGridControl.GridControl.DragOver += new DragEventHandler(SecondMovableGridControl_DragOver);
            _controlMappingSurface.SecondMovableGridControl.GridControl.DragDrop += new DragEventHandler(SecondMovableGridControl_DragDrop);
            
            // Starting pairs are added with events suspended, so no Before or After event of this
            // wrapper fires for them even if the surface reports the additions. A failure aborts
            // construction with an ArgumentException naming both columns and carrying the
            // surface's exception as inner.
            _eventsSuspended = true;
            foreach (Mapping mapping in connections)
            {
                try
                {
                    _controlMappingSurface.AddConnector(mapping.FirstColumnName, mapping.SecondColumnName);
                }
                catch (Exception err)
                {
                    throw new ArgumentException("Unable to map " + mapping.FirstColumnName + " to " + mapping.SecondColumnName + ".", err);
                }
            }
            _eventsSuspended = false;

            _selectedConnections = new List<SurfaceConnection>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds a new MappingList in the surface's connection order, resolving each connector's
        /// source name in the first table and destination name in the second; editing the returned
        /// list does not change the surface.
        /// </summary>
        public MappingList GetMappingList()
        {
            MappingList newConnections = new MappingList();
            foreach (DtsSurfaceConnection connection in _controlMappingSurface.Connections)
            {
                ColumnInformation source = _firstTableColumns[(String)connection.SourceConnectorObject];
                ColumnInformation destination = _secondTableColumns[(String)connection.DestinationConnectorObject];
                newConnections.AddMapping(source, destination);
            }
            return newConnections;
        }

        /// <summary>
        /// Index walk: a removed connection lets the next one slide into the same index, while a
        /// cancelled one is stepped over. Example: three connections, and the handler cancels only
        /// the second; remove at 0 (count 2), cancel at 0 so index becomes 1, remove at 1 (count
        /// 1), and the loop stops with only the cancelled pair left.
        /// </summary>
        public void RemoveAllMappings()
        {
            int index = 0;
            while (_controlMappingSurface.Connections.Count > index)
            {
                BeforeMappingEventArgs args = new BeforeMappingEventArgs(_firstTableColumns[(String)_controlMappingSurface.Connections[index].SourceConnectorObject], _secondTableColumns[(String)_controlMappingSurface.Connections[index].DestinationConnectorObject]);
                RaiseBeforeMappingDeletedEvent(ref args);
                if (!args.Cancelled)
                {
                    // Removes straight from the Connections collection. This method raises no
                    // After event itself; AfterMappingDeleted comes only from the surface's
                    // SurfaceConnectionRemoved callback.
                    _controlMappingSurface.Connections.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Both names are resolved in their tables to build the Before args before the surface is
        /// touched, and a cancel leaves the surface unchanged.
        /// </summary>
        public void AddMapping(string firstTableColumnName, string secondTableColumnName)
        {
            BeforeMappingEventArgs args = new BeforeMappingEventArgs(_firstTableColumns[firstTableColumnName], _secondTableColumns[secondTableColumnName]);
            RaiseBeforeMappingCreatedEvent(ref args);
            if (!args.Cancelled)
            {
                _controlMappingSurface.AddConnector(firstTableColumnName, secondTableColumnName);
            }
        }

        #endregion

        #region Events for Mapping Surface

        /// <summary>
        /// Maps the new connection's source name to the first table and its destination name to the
        /// second, then raises AfterMappingCreated.
        /// </summary>
        private void _controlMappingSurface_SurfaceConnectionAdded(object sender, Microsoft.DataWarehouse.Controls.SurfaceConnectionEventArgs args)
        {
            AfterMappingEventArgs eventArgs = new AfterMappingEventArgs(_firstTableColumns[(String)args.Connection.SourceConnectorObject], _secondTableColumns[(String)args.Connection.DestinationConnectorObject]);
            RaiseAfterMappingCreatedEvent(eventArgs);
        }

        /// <summary>
        /// Same name resolution as the add callback, raising AfterMappingDeleted once the surface
        /// has dropped the connection.
        /// </summary>
        private void _controlMappingSurface_SurfaceConnectionRemoved(object sender, Microsoft.DataWarehouse.Controls.SurfaceConnectionEventArgs args)
        {
            AfterMappingEventArgs eventArgs = new AfterMappingEventArgs(_firstTableColumns[(String)args.Connection.SourceConnectorObject], _secondTableColumns[(String)args.Connection.DestinationConnectorObject]);
            RaiseAfterMappingDeletedEvent(eventArgs);
        }

        /// <summary>
        /// Keeps _selectedConnections in step with the surface's selection; List.Remove on a
        /// connection not in the list does nothing.
        /// </summary>
        private void _controlMappingSurface_SelectedSurfaceConnectionRemoved(object sender, Microsoft.DataWarehouse.Controls.SurfaceConnectionEventArgs args)
        {
            _selectedConnections.Remove(args.Connection);
        }

        private void _controlMappingSurface_SelectedSurfaceConnectionAdded(object sender, Microsoft.DataWarehouse.Controls.SurfaceConnectionEventArgs args)
        {
            _selectedConnections.Add(args.Connection);
        }

        /// <summary>
        /// Asks BeforeMappingDeleted about each selected connection in selection order; the first
        /// cancel sets CancelAction on the surface's args and stops the loop, so later selected
        /// connections get no event.
        /// </summary>
        private void _controlMappingSurface_DeleteConnectorsEvent(object sender, Microsoft.DataTransformationServices.Design.DeleteConnectorsEventArgs args)
        {
            foreach (Microsoft.DataWarehouse.Controls.SurfaceConnection conn in _selectedConnections)
            {
                BeforeMappingEventArgs eventArgs = new BeforeMappingEventArgs(_firstTableColumns[(String)conn.SourceConnectorObject], _secondTableColumns[(String)conn.DestinationConnectorObject]);
                RaiseBeforeMappingDeletedEvent(ref eventArgs);
                if (eventArgs.Cancelled)
                {
                    args.CancelAction = true;
                    break;
                }
            }
        }

        #endregion

        #region Events for surface involving tooltips

        /// <summary>
        /// Clearing the control stops the timer from updating the tooltip, and makes the next
        /// MouseMove over any row rebuild the cache, since the control check then fails even on the
        /// same row index.
        /// </summary>
        private void _controlMappingSurface_MouseLeave(object sender, EventArgs e)
        {
            _toolTipOverControl = null;
        }

        /// <summary>
        /// Writes only while the ToolTip is Active and only when the cached title or text differs
        /// from what it already shows, so an unchanged tooltip is not reassigned on every tick.
        /// </summary>
        void _controlTimer_Tick(object sender, EventArgs e)
        {
            if (_toolTipOverControl != null)
            {
                if (_controlToolTip.Active)
                {
                    if (_toolTipTitle != _controlToolTip.ToolTipTitle || _toolTipContents != _controlToolTip.GetToolTip(_toolTipOverControl))
                    {
                        _controlToolTip.ToolTipTitle = _toolTipTitle;
                        _controlToolTip.SetToolTip(_toolTipOverControl, _toolTipContents);
                    }
                }
            }
        }

        #endregion

        #region Events for first text grid

        /// <summary>
        /// Stores the press point that MouseMove measures drag distance from.
        /// </summary>
        private void FirstMovableGridControl_MouseDown(object sender, MouseEventArgs e)
        {
            _dragStartedAt = e.Location;
        }
        
        private void FirstMovableGridControl_MouseUp(object sender, MouseEventArgs e)
        {
            _dragStartedAt = Point.Empty;
        }

        /// <summary>
        /// Does two jobs on each move: refreshes the tooltip cache when the pointer reaches a new
        /// row or control, and starts a drag when the left button is held far enough from the press
        /// point.
        /// </summary>
        void FirstMovableGridControl_MouseMove(object sender, MouseEventArgs e)
        {
            Microsoft.SqlServer.Management.UI.Grid.HitTestInfo hitTest = _controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(e.X, e.Y);
            // A negative RowIndex means the pointer is over no data row, and the cache is left as
            // it is.
            if (hitTest.RowIndex >= 0)
            {
                if (hitTest.RowIndex != _toolTipRowIndex || _toolTipOverControl != (Control)sender)
                {
                    _toolTipOverControl = (Control)sender;
                    _toolTipRowIndex = hitTest.RowIndex;

                    String value = _controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                        (Int32)hitTest.RowIndex,
                        _controlMappingSurface.FirstMovableGridControl.ColumnNameIndex
                    );
                    // The name shown in the grid's name column is resolved in the first table, and
                    // the description is built from that column's type, length, scale, precision
                    // and code page.
                    ColumnInformation column = _firstTableColumns[value];
                    _toolTipTitle = column.Name;
                    _toolTipContents = DataTypeInformation.BuildDescription(
                        column.DataType,
                        column.Length,
                        column.Scale,
                        column.Precision,
                        column.CodePage);
                }
            }

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // A drag starts once either axis moves more than half the system drag size.
                // Example: with a 4x4 DragSize the threshold is 2, so a 3-pixel horizontal move
                // from the press starts the drag.
                Size dragSize = new Size(Math.Abs(_dragStartedAt.X - e.X), Math.Abs(_dragStartedAt.Y - e.Y));
                if (_dragStartedAt != Point.Empty)
                {
                    if (dragSize.Width > SystemInformation.DragSize.Width / 2 || dragSize.Height > SystemInformation.DragSize.Height / 2)
                    {
                        // Hit-tests the press point, not the current one, so the dragged row is
                        // the one pressed even if the pointer has already moved off it.
                        hitTest = _controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(_dragStartedAt.X, _dragStartedAt.Y);
                        if (hitTest.RowIndex >= 0)
                        {
                            _dragStartedFrom = _controlMappingSurface.FirstMovableGridControl;
                            String value = _controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                                (Int32)hitTest.RowIndex,
                                _controlMappingSurface.FirstMovableGridControl.ColumnNameIndex
                            );
                            // The payload is the column name string with Link as the only allowed
                            // effect; DoDragDrop returns only when the drag operation ends.
                            _controlMappingSurface.FirstMovableGridControl.DoDragDrop(value, DragDropEffects.Link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses a drop back onto the grid the drag started from and any data without a string;
        /// everything else is offered as Link, which DragDrop then checks for.
        /// </summary>
        void FirstMovableGridControl_DragOver(object sender, DragEventArgs e)
        {
            if (sender == _dragStartedFrom)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if (!e.Data.GetDataPresent(typeof(String)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            else
            {
                e.Effect = DragDropEffects.Link;
                return;
            }
        }

        /// <summary>
        /// A drop on the first grid pairs the first-table row dropped on (otherValue) with the
        /// dragged second-table name (thisValue), first clearing an existing connection found on
        /// either of the two columns.
        /// </summary>
        void FirstMovableGridControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(String)))
            {
                String value = (String)e.Data.GetData(typeof(String));
                if (e.Effect == DragDropEffects.Link)
                {
                    // Drop coordinates arrive in screen space and are converted to the grid's
                    // client space before hit testing.
                    Point P = _controlMappingSurface.FirstMovableGridControl.PointToClient(new Point(e.X, e.Y));
                    Microsoft.SqlServer.Management.UI.Grid.HitTestInfo hitTest = _controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(P.X, P.Y);
                    if (hitTest.RowIndex >= 0)
                    {
                        String thisValue = (String)e.Data.GetData(typeof(String));
                        String otherValue = _controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                            (Int32)hitTest.RowIndex,
                            _controlMappingSurface.FirstMovableGridControl.ColumnNameIndex
                        );
                        // One args object, describing the new pair, is reused for up to two delete
                        // checks and the create check, and a cancel from any of them ends the drop
                        // with nothing further changed. Example: with A->X and B->Y, dropping Y on
                        // A deletes A's connectors, then B's, then adds A->Y.
                        BeforeMappingEventArgs args = new BeforeMappingEventArgs(_firstTableColumns[otherValue], _secondTableColumns[thisValue]);

                        // Looks for a connection already leaving this first-table row; the loop
                        // breaks right after DeleteConnectors so enumeration does not carry on
                        // over the changed collection.
                        foreach (DtsSurfaceConnection conn in _controlMappingSurface.Connections)
                        {
                            if (conn.SourceConnectorControl == _controlMappingSurface.FirstMovableGridControl)
                            {
                                if ((String)conn.SourceConnectorObject == otherValue)
                                {
                                    RaiseBeforeMappingDeletedEvent(ref args);
                                    if (args.Cancelled)
                                    {
                                        break;
                                    }
                                    _controlMappingSurface.DeleteConnectors((String)conn.SourceConnectorObject);
                                    break;
                                }
                            }
                        }
                        if (!args.Cancelled)
                        {
                            // Looks for a connection already arriving at the dragged second-table
                            // column and deletes it by its source name, since DeleteConnectors
                            // takes a first-table name in both loops.
                            foreach (DtsSurfaceConnection conn in _controlMappingSurface.Connections)
                            {
                                if (conn.DestinationConnectorControl == _controlMappingSurface.SecondMovableGridControl)
                                {
                                    if ((String)conn.DestinationConnectorObject == thisValue)
                                    {
                                        RaiseBeforeMappingDeletedEvent(ref args);
                                        if (args.Cancelled)
                                        {
                                            break;
                                        }
                                        _controlMappingSurface.DeleteConnectors((String)conn.SourceConnectorObject);
                                        break;
                                    }
                                }
                            }
                        }
                        if (!args.Cancelled)
                        {
                            // The create check runs only after both delete checks passed;
                            // AddConnector takes the first-table name, then the second-table name.
                            RaiseBeforeMappingCreatedEvent(ref args);
                            if (!args.Cancelled)
                            {
                                _controlMappingSurface.AddConnector(otherValue, thisValue);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Events for second text grid

        /// <summary>
        /// Same press tracking as the first grid, kept in the shared _dragStartedAt.
        /// </summary>
        private void SecondMovableGridControl_MouseDown(object sender, MouseEventArgs e)
        {
            _dragStartedAt = new Point(e.X, e.Y);
        }

        private void SecondMovableGridControl_MouseUp(object sender, MouseEventArgs e)
        {
            _dragStartedAt = Point.Empty;
        }

        /// <summary>
        /// Mirror of the first grid's MouseMove, resolving names in the second table and storing
        /// the inner GridControl as the drag origin, the control that
        /// SecondMovableGridControl_DragOver is attached to.
        /// </summary>
        void SecondMovableGridControl_MouseMove(object sender, MouseEventArgs e)
        {
            Microsoft.SqlServer.Management.UI.Grid.HitTestInfo hitTest = _controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(e.X, e.Y);
            if (hitTest.RowIndex >= 0)
            {
                if (hitTest.RowIndex != _toolTipRowIndex || _toolTipOverControl != (Control)sender)
                {
                    _toolTipOverControl = (Control)sender;
                    _toolTipRowIndex = hitTest.RowIndex;

                    String value = _controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                        (Int32)hitTest.RowIndex,
                        _controlMappingSurface.SecondMovableGridControl.ColumnNameIndex
                    );
                    ColumnInformation column = _secondTableColumns[value];
                    _toolTipTitle = column.Name;
                    _toolTipContents = DataTypeInformation.BuildDescription(
                        column.DataType,
                        column.Length,
                        column.Scale,
                        column.Precision,
                        column.CodePage);
                }
            }

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                Size dragSize = new Size(Math.Abs(_dragStartedAt.X - e.X), Math.Abs(_dragStartedAt.Y - e.Y));
                if (_dragStartedAt != Point.Empty)
                {
                    if (dragSize.Width > SystemInformation.DragSize.Width / 2 || dragSize.Height > SystemInformation.DragSize.Height / 2)
                    {
                        hitTest = _controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(_dragStartedAt.X, _dragStartedAt.Y);
                        if (hitTest.RowIndex >= 0)
                        {
                            _dragStartedFrom = _controlMappingSurface.SecondMovableGridControl.GridControl;
                            String value = _controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                                (Int32)hitTest.RowIndex,
                                _controlMappingSurface.SecondMovableGridControl.ColumnNameIndex
                            );
                            _controlMappingSurface.SecondMovableGridControl.DoDragDrop(value, DragDropEffects.Link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as the first grid's DragOver; here sender is the inner GridControl, compared
        /// with the origin stored by SecondMovableGridControl_MouseMove.
        /// </summary>
        private void SecondMovableGridControl_DragOver(object sender, DragEventArgs e)
        {
            if (sender == _dragStartedFrom)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if (!e.Data.GetDataPresent(typeof(String)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            else
            {
                e.Effect = DragDropEffects.Link;
                return;
            }
        }

        /// <summary>
        /// A drop on the second grid mirrors the first: thisValue is the dragged first-table name,
        /// otherValue the second-table row dropped on, and the pair is created as thisValue to
        /// otherValue after the same two delete checks.
        /// </summary>
        private void SecondMovableGridControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(String)))
            {
                String value = (String)e.Data.GetData(typeof(String));
                if (e.Effect == DragDropEffects.Link)
                {
                    Point P = _controlMappingSurface.SecondMovableGridControl.PointToClient(new Point(e.X, e.Y));
                    Microsoft.SqlServer.Management.UI.Grid.HitTestInfo hitTest = _controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(P.X, P.Y);
                    if (hitTest.RowIndex >= 0)
                    {
                        String thisValue = (String)e.Data.GetData(typeof(String));
                        String otherValue = _controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                            (Int32)hitTest.RowIndex,
                            _controlMappingSurface.SecondMovableGridControl.ColumnNameIndex
                        );
                        // The args name the first-table column first, matching the Before args
                        // built by the other paths.
                        BeforeMappingEventArgs args = new BeforeMappingEventArgs(_firstTableColumns[thisValue], _secondTableColumns[otherValue]);
                        AfterMappingEventArgs afterArgs = new AfterMappingEventArgs(_firstTableColumns[thisValue], _secondTableColumns[otherValue]);

                        foreach (DtsSurfaceConnection conn in _controlMappingSurface.Connections)
                        {
                            if (conn.SourceConnectorControl == _controlMappingSurface.FirstMovableGridControl)
                            {
                                if ((String)conn.SourceConnectorObject == thisValue)
                                {
                                    RaiseBeforeMappingDeletedEvent(ref args);
                                    if (args.Cancelled)
                                    {
                                        break;
                                    }
                                    // Deletes by the dragged name, which is the first-table source
                                    // of the connection just found.
                                    _controlMappingSurface.DeleteConnectors(thisValue);
                                    break;
                                }
                            }
                        }
                        if (!args.Cancelled)
                        {
                            foreach (DtsSurfaceConnection conn in _controlMappingSurface.Connections)
                            {
                                if (conn.DestinationConnectorControl == _controlMappingSurface.SecondMovableGridControl)
                                {
                                    if ((String)conn.DestinationConnectorObject == otherValue)
                                    {
                                        RaiseBeforeMappingDeletedEvent(ref args);
                                        if (args.Cancelled)
                                        {
                                            break;
                                        }
                                        // The connection already on the target second-table row is
                                        // removed through its own source name.
                                        _controlMappingSurface.DeleteConnectors((String)conn.SourceConnectorObject);
                                        break;
                                    }
                                }
                            }
                        }
                        if (!args.Cancelled)
                        {
                            RaiseBeforeMappingCreatedEvent(ref args);
                            if (!args.Cancelled)
                            {
                                // Same argument order as everywhere else: first-table name, then
                                // second-table name.
                                _controlMappingSurface.AddConnector(thisValue, otherValue);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Mapping struct

        /// <summary>
        /// Pairs a first-table column with a second-table column; GetMappingList returns these, and
        /// the constructor reads only their two names.
        /// </summary>
        public struct Mapping
        {
            private ColumnInformation _firstColumn;
            private ColumnInformation _secondColumn;

            public Mapping(ColumnInformation firstColumn, ColumnInformation secondColumn)
            {
                _firstColumn = firstColumn;
                _secondColumn = secondColumn;
            }

            public String FirstColumnName
            {
                get
                {
                    return _firstColumn.Name;
                }
            }

            public String SecondColumnName
            {
                get
                {
                    return _secondColumn.Name;
                }
            }

            /// <summary>
            /// Only the second column's full information is exposed; the first is reachable only
            /// through its name.
            /// </summary>
            public ColumnInformation SecondColumnInformation
            {
                get
                {
                    return _secondColumn;
                }
            }

            /// <summary>
            /// Formats both names with their lineage IDs, e.g. columns Id with lineage 12 and
            /// CustId with lineage 40 give Id (12) &lt;-&gt; CustId (40).
            /// </summary>
            public override string ToString()
            {
                return _firstColumn.Name + " (" + _firstColumn.LineageID.ToString() + ") <-> " + _secondColumn.Name + " (" + _secondColumn.LineageID.ToString() + ")";
            }

        }

        #endregion

        #region MappingList collection

        /// <summary>
        /// A List of Mapping with a helper that builds the struct from two ColumnInformation
        /// values; list order is the order of the adds.
        /// </summary>
        public class MappingList : List<Mapping>
        {

            public void AddMapping(ColumnInformation firstColumn, ColumnInformation secondColumn)
            {
                Mapping info = new Mapping(firstColumn, secondColumn);
                this.Add(info);
            }

            /// <summary>
            /// Reports only the count, e.g. 3 items for three mappings.
            /// </summary>
            public override string ToString()
            {
                return this.Count.ToString() + " items";
            }

        }

        #endregion

        #region Raise Events

        /// <summary>
        /// Raise the BeforeMappingCreated event
        /// </summary>
        protected virtual void RaiseBeforeMappingCreatedEvent(ref BeforeMappingEventArgs e)
        {
            try
            {
                // Skipped while events are suspended or when no handler is attached; the sender
                // passed on is the surface.
                if (!_eventsSuspended && this.BeforeMappingCreatedEvent != null)
                {
                    this.BeforeMappingCreatedEvent(_controlMappingSurface, ref e);
                }
            }
            catch
            {
                // A handler exception breaks into an attached debugger and is then rethrown with
                // its original stack to whatever triggered the raise, such as a drop handler or
                // AddMapping.
                if (System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                throw;
            }
        }
        
        /// <summary>
        /// Raise the BeforeMappingDeleted event
        /// </summary>
        protected virtual void RaiseBeforeMappingDeletedEvent(ref BeforeMappingEventArgs e)
        {
            try
            {
                // A Cancelled flag set by a handler here is what RemoveAllMappings,
                // DeleteConnectorsEvent and both drop paths check before deleting.
                if (!_eventsSuspended && this.BeforeMappingDeletedEvent != null)
                {
                    this.BeforeMappingDeletedEvent(_controlMappingSurface, ref e);
                }
            }
            catch
            {
                // Same debugger break and rethrow as the other raise methods, so a throwing
                // handler also ends the caller's loop partway through.
                if (System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                throw;
            }
        }

        /// <summary>
        /// Raise the AfterMappingCreated event
        /// </summary>
        protected virtual void RaiseAfterMappingCreatedEvent(AfterMappingEventArgs e)
        {
            try
            {
                // Also silenced while the constructor adds the starting pairs, so no
                // AfterMappingCreated arrives for them.
                if (!_eventsSuspended && this.AfterMappingCreatedEvent != null)
                {
                    this.AfterMappingCreatedEvent(_controlMappingSurface, e);
                }
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                throw;
            }
        }

        /// <summary>
        /// Raise the AfterMappingDeleted event
        /// </summary>
        protected virtual void RaiseAfterMappingDeletedEvent(AfterMappingEventArgs e)
        {
            try
            {
                // Handlers see the pair after it is gone; an exception here propagates out of the
                // surface's SurfaceConnectionRemoved callback.
                if (!_eventsSuspended && this.AfterMappingDeletedEvent != null)
                {
                    this.AfterMappingDeletedEvent(_controlMappingSurface, e);
                }
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                throw;
            }
        }

        #endregion

        #region Event Suspended

        /// <summary>
        /// Not counted: a single ResumeEvents clears any number of SuspendEvents calls. While
        /// suspended, Before handlers never run, so each action goes ahead on whatever Cancelled
        /// value the new args carry.
        /// </summary>
        public void SuspendEvents()
        {
            _eventsSuspended = true;
        }

        /// <summary>
        /// Clears the shared flag; changes made while suspended are not raised afterwards.
        /// </summary>
        public void ResumeEvents()
        {
            _eventsSuspended = false;
        }

        #endregion

    }
    
}
