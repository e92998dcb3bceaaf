/*
 * Tests that drive a DtsMappingSurfaceControl through DtsMappingSurfaceControlWrapper. Each test
 * gets a fresh form holding the surface, three existing-dimension columns and three source
 * columns, and two starting mappings, Key-SrcKey and Name-SrcName. Four handlers log every before
 * and after create or delete into _events, which the tests check for count and order. User
 * gestures are simulated by calling the controls' protected On* handlers through reflection.
 * Clicks, Delete key presses and drag-and-drop are placed by row coordinates derived from the
 * grid's row height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DataTransformationServices.Design;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;

namespace DalnoLin.SSIS.Tests
{
    public class MappingSurfaceTests : IDisposable
    {
        /// <summary>
        /// This is the grid's fixed row height, used by RowY to place the pointer on a given data
        /// row.
        /// </summary>
        private const int RowHeight = Microsoft.SqlServer.Management.UI.Grid.GridControl.RowHeight;
        private readonly Form _form = new Form { Width = 640, Height = 300 };
        private readonly DtsMappingSurfaceControl _surface = new DtsMappingSurfaceControl { Dock = DockStyle.Fill };
        private readonly ToolTip _toolTip = new ToolTip();
        private readonly ColumnInformationList _existing = new ColumnInformationList();
        private readonly ColumnInformationList _source = new ColumnInformationList();
        /// <summary>
        /// Each handler adds one entry, so the list shows both the order of events and how many
        /// were raised.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        private DtsMappingSurfaceControlWrapper _wrapper;

        public MappingSurfaceTests()
        {
            _existing.Add(new ColumnInformation("Key", 1, DataType.DT_I4, 0, 0, 0, 0));
            _existing.Add(new ColumnInformation("Name", 2, DataType.DT_WSTR, 50, 0, 0, 0));
            _existing.Add(new ColumnInformation("City", 3, DataType.DT_STR, 30, 0, 0, 1252));
            _source.Add(new ColumnInformation("SrcKey", 11, DataType.DT_I4, 0, 0, 0, 0));
            _source.Add(new ColumnInformation("SrcName", 12, DataType.DT_WSTR, 50, 0, 0, 0));
            _source.Add(new ColumnInformation("Town", 13, DataType.DT_STR, 30, 0, 0, 1252));
            _form.Controls.Add(_surface);
            _form.Show();

            DtsMappingSurfaceControlWrapper.MappingList current = new DtsMappingSurfaceControlWrapper.MappingList();
            current.AddMapping(_existing["Key"], _source["SrcKey"]);
            current.AddMapping(_existing["Name"], _source["SrcName"]);
            _wrapper = new DtsMappingSurfaceControlWrapper(_surface, _toolTip, "Existing Dimension", _existing, "Source System", _source, current);
            // The before-handlers take their arguments by ref, so a handler added later can set
            // Cancel on the same arguments after this one has logged.
            _wrapper.BeforeMappingCreated += (object sender, ref BeforeMappingEventArgs e) => _events.Add("before create " + e.SourceColumn.Name + "-" + e.DestColumn.Name);
            _wrapper.BeforeMappingDeleted += (object sender, ref BeforeMappingEventArgs e) => _events.Add("before delete " + e.SourceColumn.Name + "-" + e.DestColumn.Name);
            _wrapper.AfterMappingCreated += (sender, e) => _events.Add("created " + e.SourceColumn.Name + "-" + e.DestColumn.Name);
            _wrapper.AfterMappingDeleted += (sender, e) => _events.Add("deleted " + e.SourceColumn.Name + "-" + e.DestColumn.Name);
        }

        /// <summary>
        /// xUnit disposes each test's instance, so the form shown in the constructor is closed
        /// after every test.
        /// </summary>
        public void Dispose()
        {
            _form.Dispose();
        }

        private List<string> Mappings()
        {
            // Each mapping becomes "first-second", with the existing-dimension column first, and
            // the order of GetMappingList is kept.
            return _wrapper.GetMappingList().ConvertAll(m => m.FirstColumnName + "-" + m.SecondColumnName);
        }

        private static void Raise(Control control, string method, EventArgs e)
        {
            // The On* methods are protected, so reflection is the only way to call them from here
            // with handcrafted event arguments.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        private static int RowY(int row)
        {
            // Row 0 of the grid is its header, so data row n starts n+1 rows down, and half a row
            // more puts the pointer in its middle. For data row 1 this gives 2.5 row heights.
            return (row + 1) * RowHeight + RowHeight / 2;
        }

        private static void Drop(MovableSizableGrid from, MovableSizableGrid on, string column, int row)
        {
            // DragEventArgs carries screen coordinates, so the grid-relative point is converted
            // first.
            Point screen = on.GridControl.PointToScreen(new Point(10, RowY(row)));
            // The column name travels as the drag data's text, and Link is the only effect
            // allowed.
            DragEventArgs e = new DragEventArgs(new DataObject(column), 0, screen.X, screen.Y, DragDropEffects.Link, DragDropEffects.None);
            // OnDragOver is raised before OnDragDrop, as in a real drag, so that the drop is
            // handled.
            Raise(on.GridControl, "OnDragOver", e);
            Raise(on.GridControl, "OnDragDrop", e);
        }

        [Fact]
        public void OpensWithTheCurrentMappingsAndGivesThemBack()
        {
            DtsMappingSurfaceControlWrapper.MappingList list = _wrapper.GetMappingList();
            Assert.Equal(new[] { "Key-SrcKey", "Name-SrcName" }, Mappings());
            // Index 1 is Name-SrcName, and its second column keeps the source column's lineage ID
            // and data type.
            Assert.Equal(12, list[1].SecondColumnInformation.LineageID);
            Assert.Equal(DataType.DT_WSTR, list[1].SecondColumnInformation.DataType);
            Assert.Equal("Existing Dimension", _surface.FirstMovableGridControl.Text);
            // Row 2, column 0 of the second grid is Town, the third source column, in the order
            // the list was built.
            Assert.Equal("Town", _surface.SecondMovableGridControl.GridControl.GetCellString(2, 0));
            // Loading the starting mappings raises none of the logged events.
            Assert.Empty(_events);
        }

        [Fact]
        public void AddingAMappingCanBeCancelledAndIsReported()
        {
            // This handler is added after the logging handler, so the cancelled attempt is still
            // logged as "before create" once, with no "created" entry.
            DtsMappingSurfaceControlWrapper.BeforeMappingEventHandler cancel = (object sender, ref BeforeMappingEventArgs e) => e.Cancel = true;
            _wrapper.BeforeMappingCreated += cancel;
            _wrapper.AddMapping("City", "Town");
            Assert.Equal(2, Mappings().Count);

            _wrapper.BeforeMappingCreated -= cancel;
            _wrapper.AddMapping("City", "Town");
            Assert.Equal(new[] { "Key-SrcKey", "Name-SrcName", "City-Town" }, Mappings());
            // Two before-events come from the cancelled attempt and the accepted one, but only the
            // accepted one adds a "created" entry.
            Assert.Equal(new[] { "before create City-Town", "before create City-Town", "created City-Town" }, _events);
            // A name missing from the column list throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => _wrapper.AddMapping("Missing", "Town"));
        }

        [Fact]
        public void SelectedLinesAreDeletedWithTheDeleteKeyAndAllWithRemoveAllMappings()
        {
            // The line for row 1 runs from the first grid's right edge at Name to the second
            // grid's left edge at SrcName. The click at 540 lands at its midpoint and selects
            // Name-SrcName.
            Point start = _surface.FirstMovableGridControl.Location + new Size(_surface.FirstMovableGridControl.Width, RowY(1));
            Point end = _surface.SecondMovableGridControl.Location + new Size(0, RowY(1));
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, (start.X + end.X) / 2, (start.Y + end.Y) / 2, 0);

            bool cancelled = true;
            // The lambda reads cancelled each time it runs, so setting it to false at 548 lets the
            // same Delete key press succeed.
            _wrapper.BeforeMappingDeleted += (object sender, ref BeforeMappingEventArgs e) => e.Cancel = cancelled;
            Raise(_surface, "OnMouseDown", click);
            Raise(_surface, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(2, Mappings().Count);

            cancelled = false;
            Raise(_surface, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { "Key-SrcKey" }, Mappings());
            // The cancelled press logs only a before-event, and the accepted press logs a
            // before-event and the deletion.
            Assert.Equal(new[] { "before delete Name-SrcName", "before delete Name-SrcName", "deleted Name-SrcName" }, _events);

            _events.Clear();
            // RemoveAllMappings raises the before and after delete events for each mapping left,
            // which here is only Key-SrcKey.
            _wrapper.RemoveAllMappings();
            Assert.Empty(Mappings());
            Assert.Equal(new[] { "before delete Key-SrcKey", "deleted Key-SrcKey" }, _events);

            int keepKey = 1;
            // Cancelled keeps a cancel set by an earlier handler. The Key test then cancels only
            // the first Key deletion, because keepKey-- runs only when the name is Key and turns 1
            // into 0. RemoveAllMappings at 562 therefore deletes City-Town and keeps Key-SrcKey.
            _wrapper.BeforeMappingDeleted += (object sender, ref BeforeMappingEventArgs e) => e.Cancel = e.Cancelled || (e.SourceColumn.Name == "Key" && keepKey-- > 0);
            _wrapper.AddMapping("Key", "SrcKey");
            _wrapper.AddMapping("City", "Town");
            _wrapper.RemoveAllMappings();
            Assert.Equal(new[] { "Key-SrcKey" }, Mappings());
        }

        [Fact]
        public void DroppingAColumnOnTheOtherGridReplacesItsOldMappings()
        {
            // Dropping City on row 1 of the second grid, which is SrcName, removes the old
            // Name-SrcName link before City-SrcName is created.
            Drop(_surface.FirstMovableGridControl, _surface.SecondMovableGridControl, "City", 1);
            Assert.Equal(new[] { "Key-SrcKey", "City-SrcName" }, Mappings());
            Assert.Contains("deleted Name-SrcName", _events);
            Assert.Contains("created City-SrcName", _events);

            _events.Clear();
            // Dropping SrcKey on row 2 of the first grid, which is City, removes both City's old
            // mapping and SrcKey's old mapping. Each before-delete event names the new City-SrcKey
            // pair, while each deleted event names the mapping removed.
            Drop(_surface.SecondMovableGridControl, _surface.FirstMovableGridControl, "SrcKey", 2);
            Assert.Equal(new[] { "City-SrcKey" }, Mappings());
            Assert.Equal(new[] { "before delete City-SrcKey", "deleted City-SrcName", "before delete City-SrcKey", "deleted Key-SrcKey",
                "before create City-SrcKey", "created City-SrcKey" }, _events);
        }

        [Fact]
        public void TheTooltipOfARowShowsTheColumnAndItsDataType()
        {
            // The pointer moves over row 2 of the source grid, which is Town. The tooltip is
            // filled in later, so the loop pumps messages for up to five seconds.
            Raise(_surface.SecondMovableGridControl.GridControl, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, RowY(2), 0));
            DateTime until = DateTime.Now.AddSeconds(5);
            while (_toolTip.ToolTipTitle != "Town" && DateTime.Now < until)
                Application.DoEvents();
            Assert.Equal("Town", _toolTip.ToolTipTitle);
            // The tooltip body uses the same description format that SSISUtilityTests checks for
            // DataTypeInformation.BuildDescription.
            Assert.Equal("Data type: String [DT_STR]\nLength: 30\nCode Page: 1252 (Latin I)", _toolTip.GetToolTip(_surface.SecondMovableGridControl.GridControl));
        }
    }
}
