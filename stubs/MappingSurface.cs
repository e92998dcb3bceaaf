// Stand-in for the SSIS designer's mapping surface (Microsoft.DataTransformationServices.Design,
// Microsoft.DataWarehouse.Controls and Microsoft.SqlServer.Management.UI.Grid, from the SSIS design-time
// assemblies). SSIS is the host and is not rebuilt: a plain control with two captioned lists of column names,
// the connections between them kept in a list and drawn as lines; only the members the DalnoLin code calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DataWarehouse.Controls;
using Microsoft.SqlServer.Management.UI.Grid;

namespace Microsoft.SqlServer.Management.UI.Grid
{
    public class HitTestInfo
    {
        public HitTestInfo(long rowIndex) { RowIndex = rowIndex; }

        /// <summary>The row under the point, or -1.</summary>
        public long RowIndex { get; private set; }
    }

    /// <summary>A list of rows of text, one column each, under a header row that shows the parent's caption.</summary>
    public class GridControl : Control
    {
        public const int RowHeight = 18;
        private readonly List<string> _rows = new List<string>();

        public GridControl()
        {
            BackColor = SystemColors.Window;
        }

        internal List<string> Rows { get { return _rows; } }

        public HitTestInfo HitTest(int x, int y)
        {
            int row = y / RowHeight - 1;
            return new HitTestInfo(x >= 0 && x < Width && y >= RowHeight && row < _rows.Count ? row : -1);
        }

        public string GetCellString(int rowIndex, int columnIndex)
        {
            // columnIndex is ignored because each row here holds one string, whereas the
            // designer's grid control returns the cell of the given column.
            return _rows[rowIndex];
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, Width, RowHeight);
            e.Graphics.DrawString(Parent == null ? "" : Parent.Text, Font, SystemBrushes.ControlText, 2, 2);
            for (int i = 0; i < _rows.Count; i++)
                e.Graphics.DrawString(_rows[i], Font, SystemBrushes.WindowText, 2, (i + 1) * RowHeight + 2);
            base.OnPaint(e);
        }
    }
}

namespace Microsoft.DataWarehouse.Controls
{
    public class SurfaceConnection
    {
        public Control SourceConnectorControl { get; set; }
        public object SourceConnectorObject { get; set; }
        public Control DestinationConnectorControl { get; set; }
        public object DestinationConnectorObject { get; set; }
    }

    public class SurfaceConnectionEventArgs : EventArgs
    {
        public SurfaceConnectionEventArgs(SurfaceConnection connection) { Connection = connection; }

        public SurfaceConnection Connection { get; private set; }
    }

    public delegate void SurfaceConnectionAddedEventHandler(object sender, SurfaceConnectionEventArgs args);
    public delegate void SurfaceConnectionRemovedEventHandler(object sender, SurfaceConnectionEventArgs args);
    public delegate void SelectedSurfaceConnectionAddedEventHandler(object sender, SurfaceConnectionEventArgs args);
    public delegate void SelectedSurfaceConnectionRemovedEventHandler(object sender, SurfaceConnectionEventArgs args);
}

namespace Microsoft.DataTransformationServices.Design
{
    public class ColumnInfo
    {
        public string Name { get; set; }
    }

    public class DtsSurfaceConnection : SurfaceConnection
    {
    }

    public class DeleteConnectorsEventArgs : EventArgs
    {
        public bool CancelAction { get; set; }
    }

    public delegate void DeleteConnectorsEventHandler(object sender, DeleteConnectorsEventArgs args);

    /// <summary>A captioned grid of column names; what is dragged over or dropped on the grid reaches it too.</summary>
    public class MovableSizableGrid : Control
    {
        public enum GridLayoutCase { SourceColumns }

        private readonly GridControl _grid = new GridControl();

        public MovableSizableGrid()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.DragOver += (sender, e) => OnDragOver(e);
            _grid.DragDrop += (sender, e) => OnDragDrop(e);
            Controls.Add(_grid);
        }

        public GridControl GridControl { get { return _grid; } }
        public GridLayoutCase GridLayout { get; set; }
        public int ColumnNameIndex { get { return 0; } }

        public new bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = _grid.AllowDrop = value; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _grid.Invalidate();
            base.OnTextChanged(e);
        }

        /// <summary>The point, in the surface's coordinates, where a connection meets this row.</summary>
        internal Point RowAnchor(string columnName, bool rightEdge)
        {
            int row = _grid.Rows.IndexOf(columnName) + 1;
            return new Point(rightEdge ? Right : Left, Top + row * GridControl.RowHeight + GridControl.RowHeight / 2);
        }
    }

    /// <summary>Two grids of columns side by side, with the connections between their rows drawn as lines.</summary>
    public class DtsMappingSurfaceControl : Control
    {
        private readonly MovableSizableGrid _first = new MovableSizableGrid();
        private readonly MovableSizableGrid _second = new MovableSizableGrid();
        private readonly ConnectionCollection _connections;
        private readonly List<SurfaceConnection> _selected = new List<SurfaceConnection>();

        public DtsMappingSurfaceControl()
        {
            _connections = new ConnectionCollection(this);
            SetStyle(ControlStyles.Selectable, true);
            Controls.Add(_first);
            Controls.Add(_second);
            LayoutGrids();
        }

        public event SurfaceConnectionAddedEventHandler SurfaceConnectionAdded;
        public event SurfaceConnectionRemovedEventHandler SurfaceConnectionRemoved;
        public event SelectedSurfaceConnectionAddedEventHandler SelectedSurfaceConnectionAdded;
        public event SelectedSurfaceConnectionRemovedEventHandler SelectedSurfaceConnectionRemoved;
        public event DeleteConnectorsEventHandler DeleteConnectorsEvent;

        public bool TwoTables { get; set; }
        public MovableSizableGrid FirstMovableGridControl { get { return _first; } }
        public MovableSizableGrid SecondMovableGridControl { get { return _second; } }
        public ConnectionCollection Connections { get { return _connections; } }

        public void InitializeFirstTable(ColumnInfo[] columns)
        {
            FillGrid(_first, columns);
        }

        public void InitializeSecondTable(ColumnInfo[] columns)
        {
            FillGrid(_second, columns);
        }

        /// <summary>Connects a row of the first grid to a row of the second.</summary>
        public void AddConnector(string firstColumnName, string secondColumnName)
        {
            if (!_first.GridControl.Rows.Contains(firstColumnName) || !_second.GridControl.Rows.Contains(secondColumnName))
                throw new ArgumentException("No such column: " + firstColumnName + " or " + secondColumnName);
            _connections.Add(new DtsSurfaceConnection
            {
                SourceConnectorControl = _first, SourceConnectorObject = firstColumnName,
                DestinationConnectorControl = _second, DestinationConnectorObject = secondColumnName
            });
        }

        /// <summary>Deletes the connections that start at this row of the first grid.</summary>
        public void DeleteConnectors(string firstColumnName)
        {
            for (int i = _connections.Count - 1; i >= 0; i--)
                if ((string)_connections[i].SourceConnectorObject == firstColumnName)
                    _connections.RemoveAt(i);
        }

        private static void FillGrid(MovableSizableGrid grid, ColumnInfo[] columns)
        {
            grid.GridControl.Rows.Clear();
            foreach (ColumnInfo column in columns)
                grid.GridControl.Rows.Add(column.Name);
            grid.GridControl.Invalidate();
        }

        private void LayoutGrids()
        {
            int width = Math.Max(40, Width / 3);
            _first.SetBounds(0, 0, width, Height);
            _second.SetBounds(Width - width, 0, width, Height);
        }

        protected override void OnResize(EventArgs e)
        {
            LayoutGrids();
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            foreach (SurfaceConnection c in _connections)
            {
                using (Pen pen = new Pen(_selected.Contains(c) ? SystemColors.Highlight : SystemColors.ControlText, _selected.Contains(c) ? 3 : 1))
                    e.Graphics.DrawLine(pen, Start(c), End(c));
            }
            base.OnPaint(e);
        }

        /// <summary>A click on a line selects it alone; a click elsewhere clears the selection.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            SurfaceConnection hit = null;
            foreach (SurfaceConnection c in _connections)
                if (DistanceToLine(e.Location, Start(c), End(c)) <= 4)
                    hit = c;
            foreach (SurfaceConnection c in _selected.ToArray())
                if (c != hit)
                    Deselect(c);
            if (hit != null && !_selected.Contains(hit))
            {
                _selected.Add(hit);
                if (SelectedSurfaceConnectionAdded != null)
                    SelectedSurfaceConnectionAdded(this, new SurfaceConnectionEventArgs(hit));
            }
            Invalidate();
            base.OnMouseDown(e);
        }

        /// <summary>The Delete key deletes the selected lines, unless the DeleteConnectorsEvent cancels.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && _selected.Count > 0)
            {
                DeleteConnectorsEventArgs args = new DeleteConnectorsEventArgs();
                if (DeleteConnectorsEvent != null)
                    DeleteConnectorsEvent(this, args);
                if (!args.CancelAction)
                {
                    foreach (SurfaceConnection c in _selected.ToArray())
                    {
                        Deselect(c);
                        _connections.Remove((DtsSurfaceConnection)c);
                    }
                }
            }
            base.OnKeyDown(e);
        }

        private void Deselect(SurfaceConnection c)
        {
            _selected.Remove(c);
            if (SelectedSurfaceConnectionRemoved != null)
                SelectedSurfaceConnectionRemoved(this, new SurfaceConnectionEventArgs(c));
        }

        private Point Start(SurfaceConnection c)
        {
            return _first.RowAnchor((string)c.SourceConnectorObject, true);
        }

        private Point End(SurfaceConnection c)
        {
            return _second.RowAnchor((string)c.DestinationConnectorObject, false);
        }

        private static double DistanceToLine(Point p, Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>The surface's connections; adding or removing one raises the surface's events.</summary>
        public class ConnectionCollection : Collection<DtsSurfaceConnection>
        {
            private readonly DtsMappingSurfaceControl _owner;

            internal ConnectionCollection(DtsMappingSurfaceControl owner) { _owner = owner; }

            protected override void InsertItem(int index, DtsSurfaceConnection item)
            {
                base.InsertItem(index, item);
                _owner.Invalidate();
                if (_owner.SurfaceConnectionAdded != null)
                    _owner.SurfaceConnectionAdded(_owner, new SurfaceConnectionEventArgs(item));
            }

            protected override void RemoveItem(int index)
            {
                DtsSurfaceConnection item = this[index];
                base.RemoveItem(index);
                _owner.Invalidate();
                if (_owner.SurfaceConnectionRemoved != null)
                    _owner.SurfaceConnectionRemoved(_owner, new SurfaceConnectionEventArgs(item));
            }
        }
    }
}
