/*
 * Handles tree-list callback commands. Each command parses its space-separated argument string in
 * ReadArguments into fields, and Execute then acts on those fields, so parsing has to come first.
 * The expand command expands a node and can answer with partial HTML for just that node. The pager
 * command changes the page index or page size and raises the change events only after the new
 * state is stored. The other commands reorder, show or hide a column, set a column's sort order,
 * or ignore arguments and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using DevExpress.Utils;
using DevExpress.Web.Internal;
using System.Collections;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web;
using DevExpress.Web.Rendering;
using DevExpress.Web.ASPxPager;
namespace DevExpress.Web.ASPxTreeList.Internal
{
    /// <summary>
    /// Expands one node. It tries to return only the re-rendered part of the tree, and falls back
    /// to the base callback result when that is not possible.
    /// </summary>
    public class TreeListExpandCommand : TreeListNodeCommand
    {
        /// <summary>
        /// Rows the client removes before inserting the partial HTML: the node's own row plus its
        /// auxiliary rows, counted before the node is expanded.
        /// </summary>
        int removeCount;
        /// <summary>
        /// Set when the node is already expanded, is not found, or a popup edit form is rendered;
        /// any of these forces the base (full) result.
        /// </summary>
        bool requireFullUpdate;
        public TreeListExpandCommand(ASPxTreeList treeList, string args) : base(treeList, args)
        {
            this.requireFullUpdate = false;
        }
        public override bool PartialUpdatePossible { get { return !this.requireFullUpdate; } }
        public override void Execute()
        {
            // Counted before SetNodeExpanded, so it reflects the collapsed layout; for example,
            // two auxiliary rows give a count of 3.
            this.removeCount = 1 + TreeListBuilderHelper.GetAuxRowCount(this.RenderHelper, this.NodeKey);
            if (this.TreeDataHelper.IsNodeExpanded(this.NodeKey))
            {
                this.requireFullUpdate = true;
                return;
            }
            TreeListNode node = this.TreeDataHelper.GetNodeByKey(this.NodeKey);
            if (node == null)
            {
                this.requireFullUpdate = true;
                return;
            }
            TreeListNodeCancelEventArgs e = new TreeListNodeCancelEventArgs(node);
            this.TreeList.RaiseNodeExpanding(e);
            // A cancelled expand does not set requireFullUpdate, so the node can still be
            // re-rendered partially in its unchanged state.
            if (!e.Cancel)
            {
                this.TreeDataHelper.SetNodeExpanded(this.NodeKey, true);
                this.TreeList.RaiseNodeExpanded(new TreeListNodeEventArgs(node));
            }
            if (this.RenderHelper.RenderPopupEditForm)
            {
                this.requireFullUpdate = true;
            }
        }
        /// <summary>
        /// Returns the base result when a full update is flagged, when the tree list reports that
        /// partial callbacks are impossible, or when the partial render yields null or empty HTML.
        /// </summary>
        public override IDictionary GetCallbackResult()
        {
            if (this.requireFullUpdate || !this.TreeList.IsPartialCallbackPossible())
            {
                return base.GetCallbackResult();
            }
            string html = this.RenderHelper.GetPartialRenderResult(this.NodeKey);
            if (string.IsNullOrEmpty(html))
            {
                return base.GetCallbackResult();
            }

            return this.CreatePartialCallbackResult(this.NodeKey, html, this.removeCount);
        }
    }

    /// <summary>
    /// Applies a pager action. Page index -1 is handled as its own state, and entering or leaving
    /// it raises both change events.
    /// </summary>
    public class TreeListPagerCommand : TreeListCommand
    {
        public TreeListPagerCommand(ASPxTreeList treeList, string args) : base(treeList, args)
        {
        }
        private string pagerArgs;
        bool fromKbd = false;
        /// <summary>
        /// The first token is the pager command. Any second token, whatever its value, marks the
        /// call as coming from the keyboard.
        /// </summary>
        protected override void ReadArguments(string args)
        {
            string[] cmdArgs = args.Split(' ');
            pagerArgs = cmdArgs[0];
            if (cmdArgs.Length > 1)
                fromKbd = true;
        }
        public override void Execute()
        {
            int pageIndex = TreeDataHelper.PageIndex;
            int pageSize = TreeDataHelper.PageSize;
            int newPageIndex = pageIndex;
            int newPageSize = pageSize;

            // Events are queued and raised at the end, so handlers see the final page index and
            // size.
            List<Action> actions = new List<Action>();
            if (ASPxPagerBase.IsChangePageSizeCommand(pagerArgs))
            {
                newPageSize = ASPxPagerBase.GetNewPageSize(pagerArgs, pageSize);

                // A non-positive size sets page index -1 and keeps the old size. A positive size
                // while the index is -1 restarts at page 0.
                if (newPageSize <= 0)
                {
                    TreeDataHelper.PageIndex = -1;
                    newPageSize = pageSize;
                }
                else if (pageIndex == -1)
                {
                    TreeDataHelper.PageIndex = 0;
                }

                // True when the index was -1 before or is -1 now. For example, index 2 with a new
                // size of 0 gives -1, so the size is stored unchanged and both events fire without
                // the validity check.
                bool showAllBeforeOrAfter = new[] { pageIndex, TreeDataHelper.PageIndex }.Any(x => x == -1);

                if ((pageSize != newPageSize && TreeDataHelper.PagerIsValidPageSize(newPageSize)) || showAllBeforeOrAfter)
                {
                    TreeDataHelper.PageSize = newPageSize;
                    actions.Add(TreeList.RaisePageSizeChanged);
                    if (showAllBeforeOrAfter)
                        actions.Add(TreeList.RaisePageIndexChanged);
                }
            }
            else
            {
                // TreeDataHelper.PageIndex still equals pageIndex here, because only the page-size
                // branch modifies it.
                newPageIndex = ASPxPagerBase.GetNewPageIndex(pagerArgs, TreeDataHelper.PageIndex, TreeDataHelper.PageCount);

                if (pageIndex != newPageIndex && TreeDataHelper.PagerIsValidPageIndex(newPageIndex))
                {
                    TreeDataHelper.PageIndex = newPageIndex;

                    actions.Add(TreeList.RaisePageIndexChanged);

                    // Moving to or from index -1 also changes how many rows are shown, so the size
                    // event is queued after the index event.
                    if (new[] { pageIndex, newPageIndex }.Any(x => x == -1))
                        actions.Add(TreeList.RaisePageSizeChanged);

                    // Keyboard paging backwards focuses the key of the last entry in
                    // RenderHelper.Rows, which must not be empty at this point.
                    if (fromKbd && newPageIndex < pageIndex)
                    {
                        TreeDataHelper.FocusedNodeKey = RenderHelper.Rows[RenderHelper.Rows.Count - 1].NodeKey;
                    }
                }
            }

            // The handlers run in the order queued, on the request's thread.
            actions.ForEach(x => x());
        }
    }
    /// <summary>
    /// Arguments are "source target before". A negative target hides the source column; otherwise
    /// the column is shown or moved next to the target.
    /// </summary>
    public class TreeListMoveColumnCommand : TreeListCommand
    {
        public TreeListMoveColumnCommand(ASPxTreeList treeList, string args) : base(treeList, args)
        {
        }
        protected int SourceIndex { get { return sourceIndex; } }
        protected int TargetIndex { get { return targetIndex; } }
        protected bool Before { get { return before; } }

        int sourceIndex;
        int targetIndex;
        bool before;
        protected override void ReadArguments(string args)
        {
            string[] cmdArgs = args.Split(' ');
            // A wrong token count throws ArgumentException. Non-numeric or non-boolean tokens make
            // Parse throw FormatException.
            if (cmdArgs.Length != 3) throw new ArgumentException();
            this.sourceIndex = int.Parse(cmdArgs[0]);
            this.targetIndex = int.Parse(cmdArgs[1]);
            this.before = bool.Parse(cmdArgs[2]);
        }
        public override void Execute()
        {
            TreeListColumn col = TreeList.Columns[this.SourceIndex];
            if (this.TargetIndex < 0)
            {
                if (col.Visible)
                {
                    this.HideColumn(col);
                }
            }
            else
            {
                int index = this.PrepareIndex(col);
                if (!col.Visible)
                {
                    this.ShowColumn(col, index);
                }
                else
                {
                    this.MoveColumn(col, index);
                }
            }
        }
        /// <summary>
        /// Starts from the target's visible index. It subtracts one when the moved column is
        /// currently visible to the left, since removing it shifts the target left, and adds one to
        /// place the column after the target. For example, column at 1, target at 4, before false
        /// gives 4, 3, then 4.
        /// </summary>
        int PrepareIndex(TreeListColumn column)
        {
            int index = TreeList.Columns[this.TargetIndex].VisibleIndex;
            if ((column.VisibleIndex > -1) && column.VisibleIndex < index)
            {
                index--;
            }
            if (!this.Before)
            {
                index++;
            }
            return index;
        }

        void MoveColumn(TreeListColumn column, int index)
        {
            column.VisibleIndex = index;
            this.TreeList.ResetVisibleColumns();
        }
        /// <summary>
        /// ShowColumn is the only path that also calls ResetVisibleData; moving and hiding reset
        /// only the visible columns.
        /// </summary>
        void ShowColumn(TreeListColumn column, int visibleIndex)
        {
            column.Visible = true;
            column.VisibleIndex = visibleIndex;
            this.TreeList.ResetVisibleColumns();
            this.TreeDataHelper.ResetVisibleData();
        }
        void HideColumn(TreeListColumn column)
        {
            column.Visible = false;
            this.TreeList.ResetVisibleColumns();
        }
    }

    /// <summary>
    /// Arguments are "column order reset". The column token is an index or a name, the order is
    /// asc, desc, none or anything else, and reset is a boolean.
    /// </summary>
    public class TreeListSortCommand : TreeListCommand
    {
        public TreeListSortCommand(ASPxTreeList treeList, string args) : base(treeList, args)
        {
        }
        TreeListDataColumn column;
        protected internal TreeListDataColumn Column { get { return column; } }
        DevExpress.Data.ColumnSortOrder sortOrder;
        protected internal DevExpress.Data.ColumnSortOrder SortOrder { get { return sortOrder; } }
        bool reset;
        protected internal bool Reset { get { return reset; } }
        protected override void ReadArguments(string args)
        {
            string[] cmdArgs = args.Split(' ');
            if (cmdArgs.Length != 3) throw new ArgumentException();
            ReadColumn(cmdArgs[0]);
            ReadSortOrder(cmdArgs[1]);
            ReadReset(cmdArgs[2]);
        }
        public override void Execute()
        {
            // A column that is not sortable ignores the request without error.
            if (!this.RenderHelper.IsColumnSortable(this.Column)) return;
            // Existing sorting is cleared before the new order is assigned, so the assignment
            // below is not cleared with it.
            if(this.Reset) this.TreeList.KillSortingInfo();
            this.Column.SortOrder = this.SortOrder;
        }
        /// <summary>
        /// A numeric token is used as a collection index; otherwise it is looked up by string. A
        /// missing or non-data column throws ArgumentException.
        /// </summary>
        void ReadColumn(string value)
        {
            int index;
            if (int.TryParse(value, out index))
            {
                column = TreeList.Columns[index] as TreeListDataColumn;
            }
            else
            {
                column = TreeList.Columns[value] as TreeListDataColumn;
            }
            if (column == null)
                throw new ArgumentException();
        }
        /// <summary>
        /// Matching ignores case. Any other value toggles: Ascending becomes Descending, while None
        /// or Descending becomes Ascending. This reads Column, so ReadColumn must run first.
        /// </summary>
        void ReadSortOrder(string value)
        {
            switch (value.ToLower())
            {
                case "desc":
                    this.sortOrder = DevExpress.Data.ColumnSortOrder.Descending;
                    return;
                case "none":
                    this.sortOrder = DevExpress.Data.ColumnSortOrder.None;
                    return;
                case "asc":
                    this.sortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                    return;
            }
            this.sortOrder = (this.Column.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending) ? DevExpress.Data.ColumnSortOrder.Descending : DevExpress.Data.ColumnSortOrder.Ascending;
        }
        /// <summary>
        /// An empty token or one that fails to parse leaves reset false, because TryParse writes
        /// false on failure.
        /// </summary>
        void ReadReset(string value)
        {
            this.reset = false;
            if (!string.IsNullOrEmpty(value))
                bool.TryParse(value, out this.reset); 
        }
    }

    /// <summary>
    /// Base for commands without arguments; the sealed empty ReadArguments ignores any argument
    /// text.
    /// </summary>
    public abstract class TreeListNoArgsCommand: TreeListCommand
    {
        public TreeListNoArgsCommand(ASPxTreeList treeList)
            : base(treeList)
        {
        }
        protected sealed override void ReadArguments(string args)
        {
        }
    }
    /// <summary>
    /// Execute changes nothing, so the callback completes without modifying tree-list state.
    /// </summary>
    public class TreeListDummyCommand : TreeListNoArgsCommand
    {
        public TreeListDummyCommand(ASPxTreeList treeList)
            : base(treeList)
        { 
        }
        public override void Execute()
        {
        }
    }
}
