/*
 * Exercises the ASPxTreeList control without a hosting page: column types and their Assign copies,
 * the column collection, sorting, and the EXPAND, PAGER, MOVECOLUMN, SORT and DUMMY commands
 * passed to PerformCallback or to the ICallbackEventHandler interface. Most tests start from Make,
 * which builds the same small tree, and read the visible order back through Names, so each
 * expected name sequence can be traced by hand. Callback results are dictionaries whose "html" and
 * "removeCount" entries are checked, and Count tallies rendered rows in the markup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;
using Xunit;

namespace TreeList.Tests
{
    public class TreeListTests
    {
        // Nodes 1 (child 11, 12), 2, 3; columns Name and OrderDate.
        static ASPxTreeList Make(int pageSize = 10)
        {
            // The ID "tl" shows up again at the start of the rendered table and inside resolved
            // editor ids, which the date-range and page-callback tests check.
            var tl = new ASPxTreeList { ID = "tl", PageSize = pageSize };
            tl.Columns.Add(new TreeListTextColumn { FieldName = "Name" });
            tl.Columns.Add(new TreeListDateTimeColumn { FieldName = "OrderDate" });
            // Names and days are picked so each sort gives its own top-level order: by Name a, b,
            // c (nodes 3, 1, 2); by OrderDate descending b (day 3), a (day 2), c (day 1).
            foreach (var (key, parent, name, day) in new[] { ("1", null, "b", 3), ("11", "1", "y", 1), ("12", "1", "x", 2), ("2", null, "c", 1), ("3", null, "a", 2) })
            {
                // Parents come before their children in the array, so FindNodeByKeyValue already
                // finds node 1 when 11 and 12 are appended; a null parent makes a top-level node.
                var n = tl.AppendNode(key, parent == null ? null : tl.FindNodeByKeyValue(parent));
                n["Name"] = name;
                n["OrderDate"] = new DateTime(2024, 1, day);
            }
            return tl;
        }
        /// <summary>
        /// GetVisibleNodes follows sorting, expansion and paging, so with node 1 collapsed only
        /// top-level names come back, and with PageSize 2 on page index 1 only "a".
        /// </summary>
        static string[] Names(ASPxTreeList tl) => tl.TreeDataHelper.GetVisibleNodes().Select(n => (string)n["Name"]).ToArray();

        [Fact]
        public void DataColumnCaptionAndAssign()
        {
            // MinWidth -5 is stored as 0, and with no Caption set ToString shows the FieldName
            // split into words, "UnitPrice" becoming "Unit Price".
            var col = new TreeListSpinEditColumn { FieldName = "UnitPrice", MinWidth = -5, ReadOnly = true };
            col.PropertiesSpinEdit.MaxValue = 9;
            col.PropertiesEdit.DisplayFormatString = "c";
            Assert.Equal("Unit Price", col.ToString());
            Assert.Equal(0, col.MinWidth);
            var copy = new TreeListSpinEditColumn();
            // Assign carries over FieldName, ReadOnly and both editor property settings; MaxValue
            // set from the int 9 reads back as the decimal 9M.
            copy.Assign(col);
            Assert.Equal("UnitPrice", copy.FieldName);
            Assert.True(copy.ReadOnly);
            Assert.Equal(9M, copy.PropertiesSpinEdit.MaxValue);
            Assert.Equal("c", copy.PropertiesEdit.DisplayFormatString);
            Assert.IsType<DateEditProperties>(new TreeListDateTimeColumn().PropertiesEdit);
            Assert.IsType<ComboBoxProperties>(new TreeListComboBoxColumn().PropertiesEdit);
        }

        [Fact]
        public void EditFormSettingsClampAndAssign()
        {
            var s = new TreeListDataColumn("A").EditFormSettings;
            // ColumnSpan 0 is raised to 1, the smallest span kept; RowSpan 3, the caption location
            // and Visible are stored as given, and all four travel through Assign.
            s.ColumnSpan = 0; s.RowSpan = 3; s.CaptionLocation = TreeListColumnEditCaptionLocation.Top; s.Visible = DefaultBoolean.False;
            Assert.Equal(1, s.ColumnSpan);
            var copy = new TreeListDataColumn("B").EditFormSettings;
            copy.Assign(s);
            Assert.Equal((1, 3, TreeListColumnEditCaptionLocation.Top, DefaultBoolean.False), (copy.ColumnSpan, copy.RowSpan, copy.CaptionLocation, copy.Visible));
        }

        [Fact]
        public void CommandColumnButtonsAndAssign()
        {
            var col = new TreeListCommandColumn();
            // Of the three built-in buttons only Edit starts hidden, and ToString shows "#"
            // instead of a caption.
            Assert.Equal("#", col.ToString());
            Assert.False(col.EditButton.Visible);
            Assert.True(col.UpdateButton.Visible && col.CancelButton.Visible);
            Assert.Equal(TreeListCommandColumnButtonType.Cancel, col.CancelButton.Type);
            col.EditButton.Visible = true; col.EditButton.Text = "Edit it"; col.UpdateButton.Visible = false;
            col.ButtonType = ButtonType.Image;
            col.CustomButtons.Add("c1", "Clone");
            var copy = new TreeListCommandColumn("Cmd");
            // The copy was built with "Cmd" yet reports "#" after Assign; button visibility and
            // text, ButtonType and the custom button looked up by its id "c1" are all copied.
            copy.Assign(col);
            Assert.Equal("#", copy.ToString());
            Assert.True(copy.EditButton.Visible);
            Assert.Equal("Edit it", copy.EditButton.Text);
            Assert.False(copy.UpdateButton.Visible);
            Assert.Equal(ButtonType.Image, copy.ButtonType);
            Assert.Equal("Clone", copy.CustomButtons["c1"].Text);
        }

        [Fact]
        public void CollectionFindsColumnsAndTurnsAutoGenerationOff()
        {
            var tl = new ASPxTreeList();
            // A tree list with no columns and one node whose only field is Total.
            tl.AppendNode(1, null)["Total"] = 5;
            // The DUMMY callback makes the control generate a column from the node's fields, so
            // column 0 is Total while AutoGenerateColumns is still true.
            tl.PerformCallback("DUMMY");
            Assert.True(tl.AutoGenerateColumns);
            Assert.Equal("Total", ((TreeListDataColumn)tl.Columns[0]).FieldName);
            var named = new TreeListTextColumn { Name = "n", FieldName = "City", Caption = "Town" };
            // Inserting a column by hand turns AutoGenerateColumns off, and the indexer then finds
            // that column by Name, FieldName or Caption alike.
            tl.Columns.Insert(0, named);
            Assert.False(tl.AutoGenerateColumns);
            Assert.Same(named, tl.Columns["n"]);
            Assert.Same(named, tl.Columns["City"]);
            Assert.Same(named, tl.Columns["Town"]);
            // VisibleIndex follows collection position: inserting at 0 pushes Total from 0 to 1,
            // and removing the inserted column brings it back to 0.
            Assert.Equal(new[] { 0, 1 }, new[] { named.VisibleIndex, tl.Columns[1].VisibleIndex });
            tl.Columns.Remove(named);
            Assert.Null(tl.Columns["n"]);
            Assert.Equal(0, tl.Columns[0].VisibleIndex);
            Assert.Throws<ArgumentNullException>(() => tl.Columns.Add(null));
        }

        [Fact]
        public void SortingThroughTreeList()
        {
            var tl = Make();
            var name = (TreeListDataColumn)tl.Columns["Name"];
            var date = (TreeListDataColumn)tl.Columns["OrderDate"];
            // Setting SortOrder alone makes OrderDate sort index 0; giving Name SortIndex 0
            // afterwards pushes OrderDate to 1 and sets Name to Ascending.
            date.SortOrder = ColumnSortOrder.Descending;
            name.SortIndex = 0;
            Assert.Equal((0, ColumnSortOrder.Ascending, 1), (name.SortIndex, name.SortOrder, date.SortIndex));
            // All names differ, so the primary Name sort alone decides the order a, b, c.
            Assert.Equal(new[] { "a", "b", "c" }, Names(tl));
            // Unsort on Name moves OrderDate up to index 0, and its descending order gives b (day
            // 3), a (day 2), c (day 1).
            name.Unsort();
            Assert.Equal(0, date.SortIndex);
            Assert.Equal(new[] { "b", "a", "c" }, Names(tl));
            // KillSortingInfo resets the column to index -1 and order None.
            tl.KillSortingInfo();
            Assert.Equal((-1, ColumnSortOrder.None), (date.SortIndex, date.SortOrder));
        }

        [Fact]
        public void DateRangeLinkResolvesOfferedNames()
        {
            var tl = Make();
            var end = new TreeListDateTimeColumn { FieldName = "ShipDate" };
            // A second date column, ShipDate, beside OrderDate.
            tl.Columns.Add(end);
            IDateEditIDResolver resolver = end;
            // Exactly one name is offered; resolving it gives an editor id built from the control
            // ID "tl", while the column's own FieldName resolves to an empty string.
            var names = resolver.GetPossibleDataItemNames();
            Assert.Single(names);
            Assert.Equal("tl_DXEditor1", resolver.GetDateEditIdByDataItemName(names[0]));
            Assert.Equal("", resolver.GetDateEditIdByDataItemName("ShipDate"));
        }

        [Fact]
        public void ExpandCallbackRendersTheSubtree()
        {
            var tl = Make();
            tl.PreviewFieldName = "Name";
            tl.EditMode = TreeListEditMode.EditForm;
            // Node 1 is in edit-form editing and a preview field is set, so the expand is rendered
            // with both in play.
            tl.StartEdit("1");
            var events = new List<string>();
            tl.NodeExpanding += (s, e) => events.Add("expanding " + e.Node.Key);
            tl.NodeExpanded += (s, e) => events.Add("expanded " + e.Node.Key);
            // NodeExpanding fires before NodeExpanded, both carrying node 1's key.
            var result = tl.PerformCallback("EXPAND|1");
            Assert.Equal(new[] { "expanding 1", "expanded 1" }, events);
            // The partial result carries removeCount 3 and markup with three rows, node 1's row
            // reading "[-] b".
            Assert.Equal(3, result["removeCount"]);
            Assert.Equal(3, Count((string)result["html"], "<tr id="));
            Assert.Contains("[-] b", (string)result["html"]);
            // Expanding node 1 a second time returns markup that includes the header row.
            Assert.Contains("<th>Name</th>", (string)tl.PerformCallback("EXPAND|1")["html"]);
        }
        /// <summary>
        /// Counts non-overlapping occurrences from how far the string shrinks when all are removed:
        /// three 7-character "&lt;tr id=" parts shrink it by 21, and 21 / 7 = 3.
        /// </summary>
        static int Count(string s, string part) => (s.Length - s.Replace(part, "").Length) / part.Length;

        [Fact]
        public void CancelledExpandKeepsNodeCollapsed()
        {
            var tl = Make();
            // Cancelling in NodeExpanding leaves node 1 collapsed, and the result holds a single
            // rendered row.
            tl.NodeExpanding += (s, e) => e.Cancel = true;
            var result = tl.PerformCallback("EXPAND|1");
            Assert.False(tl.FindNodeByKeyValue("1").Expanded);
            Assert.Equal(1, Count((string)result["html"], "<tr id="));
            // An unknown key gives a result without removeCount.
            Assert.False(tl.PerformCallback("EXPAND|9").Contains("removeCount"));
        }

        [Fact]
        public void PopupEditFormAndNoPartialCallbacksGiveFullResult()
        {
            var tl = Make();
            tl.EditMode = TreeListEditMode.PopupEditForm;
            // While a PopupEditForm edit is open the expand result has no removeCount.
            tl.StartEdit("2");
            Assert.False(tl.PerformCallback("EXPAND|1").Contains("removeCount"));
            tl = Make();
            // Turning partial callbacks off also drops removeCount, yet the node still expands.
            tl.EnablePartialCallbacks = false;
            Assert.False(tl.PerformCallback("EXPAND|1").Contains("removeCount"));
            Assert.True(tl.FindNodeByKeyValue("1").Expanded);
        }

        [Fact]
        public void PagerCallbacks()
        {
            // Page size 2 over three top-level nodes gives two pages: index 0 with two nodes,
            // index 1 with one.
            var tl = Make(pageSize: 2);
            tl.PageSizeItems = new[] { 1, 2 };
            int index = 0, size = 0;
            tl.PageIndexChanged += (s, e) => index++;
            tl.PageSizeChanged += (s, e) => size++;
            // The handlers below record whether they run on the test's thread; the final order
            // string expects every event on it.
            var thread = Thread.CurrentThread;
            var order = new List<string>();
            tl.PageIndexChanged += (s, e) => order.Add(Thread.CurrentThread == thread ? "index" : "index on another thread");
            tl.PageSizeChanged += (s, e) => order.Add(Thread.CurrentThread == thread ? "size" : "size on another thread");
            // PBN moves from page 0 to 1, raises one PageIndexChanged and leaves "a" as the only
            // visible node.
            tl.PerformCallback("PAGER|PBN");
            Assert.Equal((1, 1, 0), (tl.PageIndex, index, size));
            Assert.Equal(new[] { "a" }, Names(tl));
            // A second PBN on the last page changes nothing and raises no event.
            tl.PerformCallback("PAGER|PBN");
            Assert.Equal((1, 1), (tl.PageIndex, index));
            // 5 is not among PageSizeItems {1, 2}, so the size stays 2 and no PageSizeChanged is
            // raised.
            tl.PerformCallback("PAGER|PSP5");
            Assert.Equal((2, 0), (tl.PageSize, size));
            // PSP0 sets PageIndex -1, which shows all three nodes, keeps PageSize 2 and raises one
            // size and one index event.
            tl.PerformCallback("PAGER|PSP0");
            Assert.Equal((-1, 2, 1, 2), (tl.PageIndex, tl.PageSize, size, index));
            Assert.Equal(3, Names(tl).Length);
            // PSP1 gives size 1 on page 0, with one more event of each kind.
            tl.PerformCallback("PAGER|PSP1");
            Assert.Equal((0, 1, 2, 3), (tl.PageIndex, tl.PageSize, size, index));
            // PBA returns PageIndex to -1, again with one event of each kind.
            tl.PerformCallback("PAGER|PBA");
            Assert.Equal((-1, 3, 4), (tl.PageIndex, size, index));
            // Index 9 lies past the last page (one node per page, indexes 0 to 2); after PBP the
            // index is 1, shown as "Page 2 of 3", and one index event is added across both steps.
            tl.PageIndex = 9;
            Assert.Contains("Page 2 of 3", (string)tl.PerformCallback("PAGER|PBP")["html"]);
            Assert.Equal((1, 5), (tl.PageIndex, index));
            // Per callback: PBN raises index; PSP0 and PSP1 raise size then index; PBA raises
            // index then size; PBP raises index.
            Assert.Equal("index size index size index index size index", string.Join(" ", order));
        }

        [Fact]
        public void KeyboardPageBackFocusesLastRow()
        {
            // One node per page, on page index 2, with node 1 expanded.
            var tl = Make(pageSize: 1);
            tl.PageIndex = 2;
            tl.FindNodeByKeyValue("1").Expanded = true;
            // After PBF with "kbd", focus lands on node 12, the last child of node 1.
            tl.PerformCallback("PAGER|PBF kbd");
            Assert.Equal("12", tl.TreeDataHelper.FocusedNodeKey);
        }

        [Fact]
        public void MoveHideAndShowColumns()
        {
            var tl = Make();
            // Four columns in collection order Name, OrderDate, C, D; ToString gives their
            // captions, such as "Order Date".
            tl.Columns.Add(new TreeListTextColumn { FieldName = "C" });
            tl.Columns.Add(new TreeListTextColumn { FieldName = "D" });
            string Order() => string.Join(",", tl.RenderHelper.VisibleColumns.Select(c => c.ToString()));
            // MOVECOLUMN numbers are collection indexes: moving column 0 (Name) gives Order Date,
            // C, Name, D.
            tl.PerformCallback("MOVECOLUMN|0 3 true");
            Assert.Equal("Order Date,C,Name,D", Order());
            // Column 2 is still C after the move because collection order is unchanged; target -1
            // hides it and sets VisibleIndex -1.
            tl.PerformCallback("MOVECOLUMN|2 -1 false");
            Assert.Equal("Order Date,Name,D", Order());
            Assert.Equal(-1, tl.Columns[2].VisibleIndex);
            // Target 1 puts C back between Order Date and Name.
            tl.PerformCallback("MOVECOLUMN|2 1 false");
            Assert.Equal("Order Date,C,Name,D", Order());
            // A command with only two arguments throws ArgumentException.
            Assert.Throws<ArgumentException>(() => tl.PerformCallback("MOVECOLUMN|0 1"));
        }

        [Fact]
        public void SortCallbacks()
        {
            var tl = Make();
            // A column can be named by FieldName, as here, or by index, as below.
            tl.PerformCallback("SORT|Name desc false");
            // With "false" Name keeps sort index 0 and OrderDate joins at index 1.
            tl.PerformCallback("SORT|1 toggle false");
            Assert.Equal((0, 1), (((TreeListDataColumn)tl.Columns[0]).SortIndex, ((TreeListDataColumn)tl.Columns[1]).SortIndex));
            // With "true" the other sort is cleared (Name back to -1) and the toggle leaves
            // OrderDate Descending, giving b, a, c.
            tl.PerformCallback("SORT|1 toggle true");
            Assert.Equal(-1, ((TreeListDataColumn)tl.Columns[0]).SortIndex);
            Assert.Equal(ColumnSortOrder.Descending, ((TreeListDataColumn)tl.Columns[1]).SortOrder);
            Assert.Equal(new[] { "b", "a", "c" }, Names(tl));
            ((TreeListDataColumn)tl.Columns[0]).AllowSort = DefaultBoolean.False;
            // Name's AllowSort is False, so this SORT command leaves it unsorted.
            tl.PerformCallback("SORT|0 asc true");
            Assert.Equal(ColumnSortOrder.None, ((TreeListDataColumn)tl.Columns[0]).SortOrder);
            // An unknown column name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => tl.PerformCallback("SORT|Missing asc true"));
        }

        [Fact]
        public void DummyCallbackThroughPageCallbackInterface()
        {
            var tl = Make();
            // RaiseCallbackEvent takes the argument and GetCallbackResult returns a JSON object
            // whose "html" entry holds the markup, starting with the table and its header row.
            ICallbackEventHandler handler = tl;
            handler.RaiseCallbackEvent("DUMMY|ignored");
            var html = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(handler.GetCallbackResult())["html"];
            Assert.StartsWith("<table id=\"tl\"><tr class=\"header\"><th>Name</th>", html);
        }
    }
}
