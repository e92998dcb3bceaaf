namespace DalnoLin.SSIS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.DataTransformationServices.Design;
    using Microsoft.DataWarehouse.Controls;
    using Microsoft.SqlServer.Management.UI.Grid;

    /// <summary>
    /// Wraps the DTSMappingSurfaceControl to simplify its use in creating
    /// components for SSIS.
    /// </summary>
    public class DtsMappingSurfaceControlWrapper
    {
        private DtsMappingSurfaceControl _controlMappingSurface;
        private ToolTip _controlToolTip;
        private System.Windows.Forms.Timer _controlTimer;
        private ColumnInformationList _firstTableColumns;
        private ColumnInformationList _secondTableColumns;
        /// <summary>
        /// Point.Empty means no button press is in progress on either grid.
        /// </summary>
        private Point _dragStartedAt;
        private Control _dragStartedFrom;
        private Control _toolTipOverControl;
        /// <summary>
        /// The row and control whose details the pending tooltip holds. MouseMove rebuilds the text
        /// only when either one changes.
        /// </summary>
        private long _toolTipRowIndex;
        private string _toolTipTitle;
        private string _toolTipContents;
        private bool _eventsSuspended;
        private List<SurfaceConnection> _selectedConnections;

        /// <summary>
        /// Initializes a new instance of the DtsMappingSurfaceControlWrapper class.
        /// </summary>
        /// <param name="mappingSurfaceControl">
        /// The DtsMappingSurfaceControl under the control of this wrapper.
        /// </param>
        /// <param name="toolTipControl">
        /// The ToolTip shown by the DtsMappingSurfaceControl under the control
        /// of this wrapper.
        /// </param>
        /// <param name="firstTableName">The name to show over the first table of columns.</param>
        /// <param name="firstTableColumns">The columns available in the first table of columns.</param>
        /// <param name="secondTableName">The name to show over the second table of columns.</param>
        /// <param name="secondTableColumns">The columns available in the second table of columns.</param>
        /// <param name="connections">The mapping of the current connections.</param>
        public DtsMappingSurfaceControlWrapper(DtsMappingSurfaceControl mappingSurfaceControl, ToolTip toolTipControl, string firstTableName, ColumnInformationList firstTableColumns, string secondTableName, ColumnInformationList secondTableColumns, MappingList connections)
        {
            this._controlMappingSurface = mappingSurfaceControl;
            this._controlToolTip = toolTipControl;
            this._firstTableColumns = firstTableColumns;
            this._secondTableColumns = secondTableColumns;

            // Initialize the tooltip
            this._controlToolTip.UseFading = true;
            this._controlToolTip.IsBalloon = false;
            this._controlToolTip.ToolTipIcon = ToolTipIcon.None;

            // Initialize the timer that manages changing the tooltip to match
            // the column beneath the mouse cursor
            this._controlTimer = new Timer();
            // The pending tooltip text is copied onto the tooltip at most once per ReshowDelay.
            this._controlTimer.Interval = this._controlToolTip.ReshowDelay;
            this._controlTimer.Tick += this._controlTimer_Tick;
            this._controlTimer.Enabled = true;
            // The timer is created without a container, so it is disposed together with the
            // surface. Until then it ticks even when the pointer is elsewhere.
            this._controlMappingSurface.Disposed += delegate { this._controlTimer.Dispose(); };

            // Clearing the tracked control on leave stops the timer from updating tooltips while
            // the pointer is off the surface.
            this._controlMappingSurface.MouseLeave += this._controlMappingSurface_MouseLeave;

            // Initialize the mapping control
            ColumnInfo[] leftColumnList = new ColumnInfo[firstTableColumns.Count];
            for (int i = 0; i < firstTableColumns.Count; i++)
            {
                leftColumnList[i] = new ColumnInfo();
                leftColumnList[i].Name = this._firstTableColumns[i].Name;
            }

            ColumnInfo[] rightColumnList = new ColumnInfo[secondTableColumns.Count];
            for (int i = 0; i < secondTableColumns.Count; i++)
            {
                rightColumnList[i] = new ColumnInfo();
                rightColumnList[i].Name = this._secondTableColumns[i].Name;
            }

            this._controlMappingSurface.TwoTables = true;
            this._controlMappingSurface.InitializeFirstTable(leftColumnList);
            this._controlMappingSurface.InitializeSecondTable(rightColumnList);

            // Set the headings indicating which column is which
            this._controlMappingSurface.FirstMovableGridControl.Text = firstTableName;
            this._controlMappingSurface.FirstMovableGridControl.GridLayout =
              MovableSizableGrid.GridLayoutCase.SourceColumns;
            this._controlMappingSurface.SecondMovableGridControl.Text = secondTableName;
            this._controlMappingSurface.SecondMovableGridControl.GridLayout =
              MovableSizableGrid.GridLayoutCase.SourceColumns;

            // Setup the event handlers for the mapping control
            this._controlMappingSurface.SurfaceConnectionRemoved += new SurfaceConnectionRemovedEventHandler(this._controlMappingSurface_SurfaceConnectionRemoved);
            this._controlMappingSurface.SurfaceConnectionAdded += new SurfaceConnectionAddedEventHandler(this._controlMappingSurface_SurfaceConnectionAdded);
            this._controlMappingSurface.DeleteConnectorsEvent += new DeleteConnectorsEventHandler(this._controlMappingSurface_DeleteConnectorsEvent);
            // Selection events keep _selectedConnections in step with the surface so that the
            // delete handler knows which connections are going.
            this._controlMappingSurface.SelectedSurfaceConnectionAdded += new SelectedSurfaceConnectionAddedEventHandler(this._controlMappingSurface_SelectedSurfaceConnectionAdded);
            this._controlMappingSurface.SelectedSurfaceConnectionRemoved += new SelectedSurfaceConnectionRemovedEventHandler(this._controlMappingSurface_SelectedSurfaceConnectionRemoved);
            // Both grids accept drops, so a column can be dragged from either table onto the
            // other.
            this._controlMappingSurface.FirstMovableGridControl.AllowDrop = true;
            this._controlMappingSurface.SecondMovableGridControl.AllowDrop = true;
            this._controlMappingSurface.FirstMovableGridControl.GridControl.MouseDown += this.FirstMovableGridControl_MouseDown;
            this._controlMappingSurface.FirstMovableGridControl.GridControl.MouseUp += this.FirstMovableGridControl_MouseUp;
            this._controlMappingSurface.FirstMovableGridControl.GridControl.MouseMove += this.FirstMovableGridControl_MouseMove;
            this._controlMappingSurface.SecondMovableGridControl.GridControl.MouseDown += this.SecondMovableGridControl_MouseDown;
            this._controlMappingSurface.SecondMovableGridControl.GridControl.MouseUp += this.SecondMovableGridControl_MouseUp;
            this._controlMappingSurface.SecondMovableGridControl.GridControl.MouseMove += this.SecondMovableGridControl_MouseMove;
            this._controlMappingSurface.FirstMovableGridControl.DragOver += this.FirstMovableGridControl_DragOver;
            this._controlMappingSurface.FirstMovableGridControl.DragDrop += this.FirstMovableGridControl_DragDrop;
            this._controlMappingSurface.SecondMovableGridControl.GridControl.DragOver += this.SecondMovableGridControl_DragOver;
            this._controlMappingSurface.SecondMovableGridControl.GridControl.DragDrop += this.SecondMovableGridControl_DragDrop;

            // Events are suspended while saved mappings are restored, so handlers only see changes
            // made afterwards.
            this._eventsSuspended = true;
            foreach (Mapping thisMapping in connections)
            {
                try
                {
                    // If a saved mapping cannot be placed, construction stops with an
                    // ArgumentException naming both columns. The cause is kept as the inner
                    // exception.
                    this._controlMappingSurface.AddConnector(thisMapping.FirstColumnName, thisMapping.SecondColumnName);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Unable to map " + 
                      thisMapping.FirstColumnName + 
                      " to " + 
                      thisMapping.SecondColumnName + 
                      ".", e);
                }
            }

            this._eventsSuspended = false;

            this._selectedConnections = new List<SurfaceConnection>();
        }

        /// <summary>
        /// The event is raised before a mapping between columns is created
        /// by the user.
        /// </summary>
        public event BeforeMappingEventHandler BeforeMappingCreated;

        /// <summary>
        /// The event is raised before a mapping between columns is deleted
        /// by the user.
        /// </summary>
        public event BeforeMappingEventHandler BeforeMappingDeleted;

        /// <summary>
        /// The event is raised after a mapping between columns has been
        /// created by the user.
        /// </summary>
        public event AfterMappingEventHandler AfterMappingCreated;

        /// <summary>
        /// The event is raised after a mapping between columns has been
        /// deleted by the user.
        /// </summary>
        public event AfterMappingEventHandler AfterMappingDeleted;

        /// <summary>
        /// The delegate used for the BeforeMappingCreated and BeforeMappingDeleted events.
        /// </summary>
        /// <param name="sender">The object which called the event.</param>
        /// <param name="e">The EventArgs for this event.</param>
        public delegate void BeforeMappingEventHandler(object sender, ref BeforeMappingEventArgs e);

        /// <summary>
        /// The delegate used for the AfterMappingCreated and AfterMappingDeleted events.
        /// </summary>
        /// <param name="sender">The object which called the event.</param>
        /// <param name="e">The EventArgs for this event.</param>
        public delegate void AfterMappingEventHandler(object sender, AfterMappingEventArgs e);

        /// <summary>
        /// This structure holds a single mapping between two columns.
        /// </summary>
        public struct Mapping
        {
            private ColumnInformation _firstColumn;
            private ColumnInformation _secondColumn;

            /// <summary>
            /// Initializes a new instance of the Mapping structure.
            /// </summary>
            /// <param name="firstColumn">The column from the first table.</param>
            /// <param name="secondColumn">The column from the second table.</param>
            public Mapping(ColumnInformation firstColumn, ColumnInformation secondColumn)
            {
                this._firstColumn = firstColumn;
                this._secondColumn = secondColumn;
            }

            /// <summary>
            /// Gets the name of the column from the first table.
            /// </summary>
            public string FirstColumnName
            {
                get
                {
                    return this._firstColumn.Name;
                }
            }

            /// <summary>
            /// Gets the name of the column from the second table.
            /// </summary>
            public string SecondColumnName
            {
                get
                {
                    return this._secondColumn.Name;
                }
            }

            /// <summary>
            /// Gets the information associated with the column from the
            /// second table.
            /// </summary>
            public ColumnInformation SecondColumnInformation
            {
                get
                {
                    return this._secondColumn;
                }
            }

            /// <summary>
            /// Generates a string representation of this structure.
            /// </summary>
            /// <returns>A string representing this structure.</returns>
            public override string ToString()
            {
                // Shows names with lineage IDs, for example "Name (12) <-> Other (34)".
                return this._firstColumn.Name +
                       " (" +
                       this._firstColumn.LineageID +
                       ") <-> " +
                       this._secondColumn.Name +
                       " (" +
                       this._secondColumn.LineageID +
                       ")";
            }
        }

        /// <summary>
        /// Returns the list of column mappings currently displayed on the
        /// mapping surface.
        /// </summary>
        /// <returns>The list of mappings represented as a MappingList.</returns>
        public MappingList GetMappingList()
        {
            MappingList results = new MappingList();

            // Connector objects are column names. The source names a first-table column and the
            // destination a second-table column. The list follows the surface's connection order.
            foreach (DtsSurfaceConnection thisConnection in this._controlMappingSurface.Connections)
            {
                ColumnInformation firstColumn = this._firstTableColumns[(string)thisConnection.SourceConnectorObject];
                ColumnInformation secondColumn = this._secondTableColumns[(string)thisConnection.DestinationConnectorObject];
                results.AddMapping(firstColumn, secondColumn);
            }

            return results;
        }

        /// <summary>
        /// Removes all of the mappings on the surface.
        /// </summary>
        public void RemoveAllMappings()
        {
            // The index advances only when a handler cancels, so cancelled mappings stay and every
            // other mapping is removed. Each mapping is asked about exactly once. With no handler,
            // or with events suspended, everything is removed.
            int index = 0;
            while (this._controlMappingSurface.Connections.Count > index)
            {
                BeforeMappingEventArgs e = new BeforeMappingEventArgs(
                    this._firstTableColumns[(string)this._controlMappingSurface.Connections[index].SourceConnectorObject],
                    this._secondTableColumns[(string)this._controlMappingSurface.Connections[index].DestinationConnectorObject]);
                this.RaiseBeforeMappingDeletedEvent(ref e);
                if (!e.Cancelled)
                {
                    this._controlMappingSurface.Connections.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Adds the specified mapping.
        /// </summary>
        /// <param name="firstTableColumnName">
        /// The name of the column in the first table.
        /// </param>
        /// <param name="secondTableColumnName">
        /// The name of the column in the second table.
        /// </param>
        public void AddMapping(string firstTableColumnName, string secondTableColumnName)
        {
            // Column details are looked up by name before any handler runs. If the handler
            // cancels, the surface is not touched.
            BeforeMappingEventArgs e = new BeforeMappingEventArgs(
              this._firstTableColumns[firstTableColumnName],
              this._secondTableColumns[secondTableColumnName]);
            this.RaiseBeforeMappingCreatedEvent(ref e);
            if (!e.Cancelled)
            {
                this._controlMappingSurface.AddConnector(firstTableColumnName, secondTableColumnName);
            }
        }

        /// <summary>
        /// This is called when a connection between columns is created.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="args">
        /// The arguments used by the event. This should be of type
        /// SurfaceConnectionEventArgs.
        /// </param>
        private void _controlMappingSurface_SurfaceConnectionAdded(object sender, SurfaceConnectionEventArgs args)
        {
            // Turns the surface connector back into the column details that handlers work with.
            // Nothing is raised while events are suspended.
            AfterMappingEventArgs e = new AfterMappingEventArgs(
              this._firstTableColumns[(string)args.Connection.SourceConnectorObject],
              this._secondTableColumns[(string)args.Connection.DestinationConnectorObject]);
            this.RaiseAfterMappingCreatedEvent(e);
        }

        /// <summary>
        /// This is called when a connection between columns is removed.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="args">
        /// The arguments used by the event. This should be of type
        /// SurfaceConnectionEventArgs.
        /// </param>
        private void _controlMappingSurface_SurfaceConnectionRemoved(object sender, SurfaceConnectionEventArgs args)
        {
            AfterMappingEventArgs e = new AfterMappingEventArgs(
              this._firstTableColumns[(string)args.Connection.SourceConnectorObject],
              this._secondTableColumns[(string)args.Connection.DestinationConnectorObject]);
            this.RaiseAfterMappingDeletedEvent(e);
        }

        /// <summary>
        /// This is called when a line between columns is no longer selected by
        /// the user.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="args">
        /// The arguments used by the event. This should be of type
        /// SurfaceConnectionEventArgs.
        /// </param>
        private void _controlMappingSurface_SelectedSurfaceConnectionRemoved(object sender, SurfaceConnectionEventArgs args)
        {
            this._selectedConnections.Remove(args.Connection);
        }

        /// <summary>
        /// This is called when a line between columns is selected by the user.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="args">
        /// The arguments used by the event. This should be of type
        /// SurfaceConnectionEventArgs.
        /// </param>
        private void _controlMappingSurface_SelectedSurfaceConnectionAdded(object sender, SurfaceConnectionEventArgs args)
        {
            this._selectedConnections.Add(args.Connection);
        }

        /// <summary>
        /// This is called when the selected connections between columns are
        /// about to be deleted.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="args">
        /// The arguments used by the event. This should be of type
        /// DeleteConnectorsEventArgs.
        /// </param>
        private void _controlMappingSurface_DeleteConnectorsEvent(object sender, DeleteConnectorsEventArgs args)
        {
            // Each selected connection is offered to BeforeMappingDeleted in turn. The first
            // cancel cancels the whole delete, so none are removed and the remaining ones are not
            // asked.
            foreach (SurfaceConnection thisConnection in this._selectedConnections)
            {
                BeforeMappingEventArgs e = new BeforeMappingEventArgs(
                  this._firstTableColumns[(string)thisConnection.SourceConnectorObject],
                  this._secondTableColumns[(string)thisConnection.DestinationConnectorObject]);
                this.RaiseBeforeMappingDeletedEvent(ref e);
                if (e.Cancelled)
                {
                    args.CancelAction = true;
                    break;
                }
            }
        }

        /// <summary>
        /// This is called when the mouse leaves the mapping surface.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="e">
        /// The arguments used by the event.
        /// </param>
        private void _controlMappingSurface_MouseLeave(object sender, EventArgs e)
        {
            this._toolTipOverControl = null;
        }

        /// <summary>
        /// This method is raised whenever the timer ticks.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the timer event. 
        /// </param>
        /// <param name="e">The event arguments.</param>
        private void _controlTimer_Tick(object sender, EventArgs e)
        {
            // There is nothing to update until MouseMove has found a row, or after the pointer has
            // left the surface.
            if (this._toolTipOverControl != null)
            {
                if (this._controlToolTip.Active)
                {
                    // The tooltip is written only when the pending title or text differs from what
                    // is shown, so an unchanged tooltip is not rewritten on every tick.
                    if ((this._toolTipTitle != this._controlToolTip.ToolTipTitle) || (this._toolTipContents != this._controlToolTip.GetToolTip(this._toolTipOverControl)))
                    {
                        this._controlToolTip.ToolTipTitle = this._toolTipTitle;
                        this._controlToolTip.SetToolTip(this._toolTipOverControl, this._toolTipContents);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user presses a mouse button down over the first
        /// table of columns.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The arguments associated with the event.</param>
        private void FirstMovableGridControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Start point for the drag threshold in MouseMove; it is cleared on release.
            this._dragStartedAt = e.Location;
        }

        /// <summary>
        /// Called when the user releases a mouse button over the first table
        /// of columns.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The arguments associated with the event.</param>
        private void FirstMovableGridControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Point.Empty marks that no button is down, so moves without a press never start a
            // drag.
            this._dragStartedAt = Point.Empty;
        }

        /// <summary>
        /// Called when the mouse moves over the first column of displayed columns.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="e">The arguments passed with the event.</param>
        private void FirstMovableGridControl_MouseMove(object sender, MouseEventArgs e)
        {
            HitTestInfo rowHit = this._controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(e.X, e.Y);
            // RowIndex is negative when the pointer is not over a row. The pending tooltip text is
            // rebuilt only when the row or the grid changes; the timer copies it onto the tooltip.
            if (rowHit.RowIndex >= 0 && (rowHit.RowIndex != this._toolTipRowIndex || this._toolTipOverControl != (Control)sender))
            {
                this._toolTipOverControl = (Control)sender;
                this._toolTipRowIndex = rowHit.RowIndex;
                string columnName = this._controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString((int)rowHit.RowIndex, this._controlMappingSurface.FirstMovableGridControl.ColumnNameIndex);
                ColumnInformation column = this._firstTableColumns[columnName];
                this._toolTipTitle = column.Name;
                this._toolTipContents = SSISUtility.DataTypeInformation.BuildDescription(column.DataType, column.Length, column.Scale, column.Precision, column.CodePage);
            }

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // A drag starts once the pointer moves more than half the system drag size from
                // the press point on either axis. With a 4x4 drag size, a 3-pixel move starts it.
                // Point.Empty means no press is recorded since the last release.
                Size dragSize = new Size(Math.Abs(this._dragStartedAt.X - e.X), Math.Abs(this._dragStartedAt.Y - e.Y));
                if (this._dragStartedAt != Point.Empty && (dragSize.Width > SystemInformation.DragSize.Width / 2 || dragSize.Height > SystemInformation.DragSize.Height / 2))
                {
                    // The hit test uses the press point, not the current one, so the dragged
                    // column is the one the user pressed on.
                    rowHit = this._controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(
                        this._dragStartedAt.X,
                        this._dragStartedAt.Y);
                    if (rowHit.RowIndex >= 0)
                    {
                        // Recorded so that DragOver refuses a drop back onto the grid the drag
                        // came from.
                        this._dragStartedFrom = this._controlMappingSurface.FirstMovableGridControl;
                        string columnName = this._controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString((int)rowHit.RowIndex, this._controlMappingSurface.FirstMovableGridControl.ColumnNameIndex);
                        // DoDragDrop does not return until the drop ends. The payload is the
                        // column name, and only Link is offered.
                        this._controlMappingSurface.FirstMovableGridControl.DoDragDrop(
                            columnName,
                            DragDropEffects.Link);
                    }
                }
            }
        }

        /// <summary>
        /// This is called when a column is dragged over the first table of displayed columns.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The arguments for the event.</param>
        private void FirstMovableGridControl_DragOver(object sender, DragEventArgs e)
        {
            // A column cannot be dropped on the grid it was dragged from. Only string data, a
            // column name, is accepted, and Link matches the effect offered by DoDragDrop.
            if (sender == this._dragStartedFrom)
            {
                e.Effect = DragDropEffects.None;
            }
            else if (!e.Data.GetDataPresent(typeof(string)))
            {
                e.Effect = DragDropEffects.None;
            }
            else
            {
                e.Effect = DragDropEffects.Link;
            }
        }

        /// <summary>
        /// This is called after a column is dropped over the first table of columns.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The arguments used by the event.</param>
        private void FirstMovableGridControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(string)))
            {
                // Proceeds only when DragOver accepted the drop with the Link effect.
                if (e.Effect == DragDropEffects.Link)
                {
                    // DragEventArgs gives screen coordinates, but the hit test needs them relative
                    // to the grid.
                    Point coordinates = this._controlMappingSurface.FirstMovableGridControl.PointToClient(new Point(e.X, e.Y));
                    HitTestInfo rowHit = this._controlMappingSurface.FirstMovableGridControl.GridControl.HitTest(
                        coordinates.X,
                        coordinates.Y);
                    if (rowHit.RowIndex >= 0)
                    {
                        // The drag data is a column name from the other table, put there by
                        // DoDragDrop in that table's MouseMove.
                        string secondColumnName = (string)e.Data.GetData(typeof(string));
                        string firstColumnName = this._controlMappingSurface.FirstMovableGridControl.GridControl.GetCellString(
                            (int)rowHit.RowIndex,
                            this._controlMappingSurface.FirstMovableGridControl.ColumnNameIndex);
                        // The same arguments, naming the dropped pair, are passed to every Before
                        // event below. Once a handler sets Cancelled, every later step is skipped
                        // and no new mapping is added.
                        BeforeMappingEventArgs deleteEvent = new BeforeMappingEventArgs(
                            this._firstTableColumns[firstColumnName],
                            this._secondTableColumns[secondColumnName]);
                        // A column holds at most one mapping. The dropped pair first replaces any
                        // mapping on the first-table column, then any mapping on the second-table
                        // column. Each removal asks BeforeMappingDeleted first.
                        foreach (DtsSurfaceConnection connection in this._controlMappingSurface.Connections)
                        {
                            if (connection.SourceConnectorControl == this._controlMappingSurface.FirstMovableGridControl &&
                                (string)connection.SourceConnectorObject == firstColumnName)
                            {
                                this.RaiseBeforeMappingDeletedEvent(ref deleteEvent);
                                if (!deleteEvent.Cancelled)
                                {
                                    this._controlMappingSurface.DeleteConnectors((string)connection.SourceConnectorObject);
                                }

                                // Only the first match is handled; the loop ends before the
                                // changed collection is enumerated further.
                                break;
                            }
                        }

                        if (!deleteEvent.Cancelled)
                        {
                            foreach (DtsSurfaceConnection connection in this._controlMappingSurface.Connections)
                            {
                                if (connection.DestinationConnectorControl == this._controlMappingSurface.SecondMovableGridControl &&
                                    (string)connection.DestinationConnectorObject == secondColumnName)
                                {
                                    this.RaiseBeforeMappingDeletedEvent(ref deleteEvent);
                                    if (!deleteEvent.Cancelled)
                                    {
                                        // Connectors are removed by first-table column name, so
                                        // the mapping found through its second-table end is
                                        // removed through its source name.
                                        this._controlMappingSurface.DeleteConnectors((string)connection.SourceConnectorObject);
                                    }

                                    break;
                                }
                            }
                        }

                        if (!deleteEvent.Cancelled)
                        {
                            this.RaiseBeforeMappingCreatedEvent(ref deleteEvent);
                            if (!deleteEvent.Cancelled)
                            {
                                this._controlMappingSurface.AddConnector(firstColumnName, secondColumnName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user presses a mouse button down over the second
        /// table of columns.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The arguments associated with the event.</param>
        private void SecondMovableGridControl_MouseDown(object sender, MouseEventArgs e)
        {
            this._dragStartedAt = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Called when the user releases a mouse button over the second table
        /// of columns.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The arguments associated with the event.</param>
        private void SecondMovableGridControl_MouseUp(object sender, MouseEventArgs e)
        {
            this._dragStartedAt = Point.Empty;
        }

        /// <summary>
        /// Called when the mouse moves over the second column of displayed columns.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="e">The arguments passed with the event.</param>
        private void SecondMovableGridControl_MouseMove(object sender, MouseEventArgs e)
        {
            HitTestInfo rowHit = this._controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(e.X, e.Y);
            // Same rules as the first table, with details looked up in the second column list.
            if (rowHit.RowIndex >= 0 && (rowHit.RowIndex != this._toolTipRowIndex || this._toolTipOverControl != (Control)sender))
            {
                this._toolTipOverControl = (Control)sender;
                this._toolTipRowIndex = rowHit.RowIndex;
                string columnName = this._controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString((int)rowHit.RowIndex, this._controlMappingSurface.SecondMovableGridControl.ColumnNameIndex);
                ColumnInformation column = this._secondTableColumns[columnName];
                this._toolTipTitle = column.Name;
                this._toolTipContents = SSISUtility.DataTypeInformation.BuildDescription(column.DataType, column.Length, column.Scale, column.Precision, column.CodePage);
            }

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Same threshold and press-point rules as the first table.
                Size dragSize = new Size(Math.Abs(this._dragStartedAt.X - e.X), Math.Abs(this._dragStartedAt.Y - e.Y));
                if (this._dragStartedAt != Point.Empty && (dragSize.Width > SystemInformation.DragSize.Width / 2 || dragSize.Height > SystemInformation.DragSize.Height / 2))
                {
                    rowHit = this._controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(
                        this._dragStartedAt.X,
                        this._dragStartedAt.Y);
                    if (rowHit.RowIndex >= 0)
                    {
                        this._dragStartedFrom = this._controlMappingSurface.SecondMovableGridControl.GridControl;
                        string columnName = this._controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString((int)rowHit.RowIndex, this._controlMappingSurface.SecondMovableGridControl.ColumnNameIndex);
                        this._controlMappingSurface.SecondMovableGridControl.DoDragDrop(
                            columnName,
                            DragDropEffects.Link);
                    }
                }
            }
        }

        /// <summary>
        /// This is called when a column is dragged over the second table of columns.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The arguments for the event.</param>
        private void SecondMovableGridControl_DragOver(object sender, DragEventArgs e)
        {
            // Same acceptance rules as the first table.
            if (sender == this._dragStartedFrom)
            {
                e.Effect = DragDropEffects.None;
            }
            else if (!e.Data.GetDataPresent(typeof(string)))
            {
                e.Effect = DragDropEffects.None;
            }
            else
            {
                e.Effect = DragDropEffects.Link;
            }
        }

        /// <summary>
        /// This is called after a column is dropped over the second table of columns.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The arguments used by the event.</param>
        private void SecondMovableGridControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(string)))
            {
                if (e.Effect == DragDropEffects.Link)
                {
                    Point coordinates = this._controlMappingSurface.SecondMovableGridControl.PointToClient(new Point(e.X, e.Y));
                    HitTestInfo rowHit = this._controlMappingSurface.SecondMovableGridControl.GridControl.HitTest(
                        coordinates.X,
                        coordinates.Y);
                    if (rowHit.RowIndex >= 0)
                    {
                        // Here the dragged name comes from the first table, and the row under the
                        // drop gives the second-table column.
                        string firstColumnName = (string)e.Data.GetData(typeof(string));
                        string secondColumnName = this._controlMappingSurface.SecondMovableGridControl.GridControl.GetCellString(
                            (int)rowHit.RowIndex,
                            this._controlMappingSurface.SecondMovableGridControl.ColumnNameIndex);
                        // Same order as a drop on the first table: clear the first-table column's
                        // mapping, then the second-table column's, then add. A cancel at any step
                        // skips the rest.
                        BeforeMappingEventArgs deleteEvent = new BeforeMappingEventArgs(
                            this._firstTableColumns[firstColumnName],
                            this._secondTableColumns[secondColumnName]);
                        foreach (DtsSurfaceConnection connection in this._controlMappingSurface.Connections)
                        {
                            if (connection.SourceConnectorControl == this._controlMappingSurface.FirstMovableGridControl &&
                                (string)connection.SourceConnectorObject == firstColumnName)
                            {
                                this.RaiseBeforeMappingDeletedEvent(ref deleteEvent);
                                if (!deleteEvent.Cancelled)
                                {
                                    this._controlMappingSurface.DeleteConnectors(firstColumnName);
                                }

                                break;
                            }
                        }

                        if (!deleteEvent.Cancelled)
                        {
                            foreach (DtsSurfaceConnection connection in this._controlMappingSurface.Connections)
                            {
                                if (connection.DestinationConnectorControl == this._controlMappingSurface.SecondMovableGridControl &&
                                    (string)connection.DestinationConnectorObject == secondColumnName)
                                {
                                    this.RaiseBeforeMappingDeletedEvent(ref deleteEvent);
                                    if (!deleteEvent.Cancelled)
                                    {
                                        this._controlMappingSurface.DeleteConnectors((string)connection.SourceConnectorObject);
                                    }

                                    break;
                                }
                            }
                        }

                        if (!deleteEvent.Cancelled)
                        {
                            this.RaiseBeforeMappingCreatedEvent(ref deleteEvent);
                            if (!deleteEvent.Cancelled)
                            {
                                this._controlMappingSurface.AddConnector(firstColumnName, secondColumnName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Suspends the events normally associates with creating and deleting mappings.
        /// </summary>
        public void SuspendEvents()
        {
            // Suspending silences all four events. Calls are not counted, so one ResumeEvents
            // undoes any number of SuspendEvents calls.
            this._eventsSuspended = true;
        }

        /// <summary>
        /// Resumes the events that were associated with creating and deleting mappings.
        /// </summary>
        public void ResumeEvents()
        {
            this._eventsSuspended = false;
        }

        /// <summary>
        /// This method raises the BeforeMappingCreated event, if the events
        /// have not been suspended.  Thrown exceptions break into an attached
        /// debugger before being rethrown.
        /// </summary>
        /// <param name="e">The BeforeMappingEventArgs.</param>
        protected virtual void RaiseBeforeMappingCreatedEvent(ref BeforeMappingEventArgs e)
        {
            try
            {
                // The surface, not this wrapper, is passed as sender. The arguments go by
                // reference, so the caller sees Cancelled as the handler left it.
                if (!this._eventsSuspended && this.BeforeMappingCreated != null)
                {
                    this.BeforeMappingCreated(this._controlMappingSurface, ref e);
                }
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw;
            }
        }

        /// <summary>
        /// This method raises the BeforeMappingDeleted event, if the events
        /// have not been suspended.  Thrown exceptions break into an attached
        /// debugger before being rethrown.
        /// </summary>
        /// <param name="e">The BeforeMappingEventArgs.</param>
        protected virtual void RaiseBeforeMappingDeletedEvent(ref BeforeMappingEventArgs e)
        {
            try
            {
                // Same sender and cancel rules as for creation.
                if (!this._eventsSuspended && this.BeforeMappingDeleted != null)
                {
                    this.BeforeMappingDeleted(this._controlMappingSurface, ref e);
                }
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw;
            }
        }

        /// <summary>
        /// This method raises the AfterMappingCreated event, if the events
        /// have not been suspended.  Thrown exceptions break into an attached
        /// debugger before being rethrown.
        /// </summary>
        /// <param name="e">The AfterMappingEventArgs.</param>
        protected virtual void RaiseAfterMappingCreatedEvent(AfterMappingEventArgs e)
        {
            try
            {
                // After events carry the surface as sender and cannot cancel anything.
                if (!this._eventsSuspended && this.AfterMappingCreated != null)
                {
                    this.AfterMappingCreated(this._controlMappingSurface, e);
                }
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw;
            }
        }

        /// <summary>
        /// This method raises the AfterMappingDeleted event, if the events
        /// have not been suspended.  Thrown exceptions break into an attached
        /// debugger before being rethrown.
        /// </summary>
        /// <param name="e">The AfterMappingEventArgs.</param>
        protected virtual void RaiseAfterMappingDeletedEvent(AfterMappingEventArgs e)
        {
            try
            {
                if (!this._eventsSuspended && this.AfterMappingDeleted != null)
                {
                    this.AfterMappingDeleted(this._controlMappingSurface, e);
                }
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw;
            }
        }

        /// <summary>
        /// This class holds a list of mappings.
        /// </summary>
        public class MappingList : System.Collections.Generic.List<Mapping>
        {
            /// <summary>
            /// Appends a new mapping to the end of the current list.
            /// </summary>
            /// <param name="firstColumn">The ColumnInformation of the column in the first table.</param>
            /// <param name="secondColumn">The ColumnInformation of the column in the second table.</param>
            public void AddMapping(ColumnInformation firstColumn, ColumnInformation secondColumn)
            {
                this.Add(new Mapping(firstColumn, secondColumn));
            }

            /// <summary>
            /// Converts the MappingList to a string.
            /// </summary>
            /// <returns>A string representing the current MappingList.</returns>
            public override string ToString()
            {
                // Only the count is shown, for example "3 items", not the mappings themselves.
                return this.Count.ToString() + " items";
            }
        }
    }
}
