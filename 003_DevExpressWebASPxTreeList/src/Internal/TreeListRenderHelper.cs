/*
 * Turns the data helper's visible nodes into a flat row list and writes it out as an HTML table
 * with a header row and a pager line. Each node gives a data row, then a preview row when a
 * preview field is set, then an edit-form row when it is the node being edited in EditForm mode.
 * Rows is rebuilt on every access, while VisibleColumns stays cached until ResetVisibleColumns is
 * called. Partial rendering uses the same row list and relies on it being in depth-first order.
 */
namespace DevExpress.Web.ASPxTreeList.Internal {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Web;
	using System.Web.UI;
	using DevExpress.Utils;

	public enum TreeListRowKind { Data, Preview, EditForm }
	public class TreeListRowInfo {
		public TreeListRowInfo(string nodeKey, TreeListRowKind kind) { NodeKey = nodeKey; Kind = kind; }
		public string NodeKey { get; private set; }
		public TreeListRowKind Kind { get; private set; }
	}

	// Builds the rows of the current page and renders them as an HTML table.
	public class TreeListRenderHelper {
		readonly ASPxTreeList treeList;
		List<TreeListColumn> visibleColumns;
		public TreeListRenderHelper(ASPxTreeList treeList) { this.treeList = treeList; }
		protected ASPxTreeList TreeList { get { return treeList; } }
		TreeListDataHelper Data { get { return treeList.TreeDataHelper; } }
		public IList<TreeListColumn> VisibleColumns {
			get {
				if(visibleColumns == null)
					visibleColumns = treeList.Columns.Cast<TreeListColumn>().Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
				return visibleColumns;
			}
		}
		public void ResetVisibleColumns() { visibleColumns = null; }
		// A data row per visible node, followed by its auxiliary rows (preview, inline edit form).
		public IList<TreeListRowInfo> Rows {
			get {
				// Rows is rebuilt on every get; GetPartialRenderResult and GetAuxRowCount each pay
				// for a full rebuild.
				List<TreeListRowInfo> rows = new List<TreeListRowInfo>();
				foreach(TreeListNode node in Data.GetVisibleNodes()) {
					rows.Add(new TreeListRowInfo(node.Key, TreeListRowKind.Data));
					if(!string.IsNullOrEmpty(treeList.PreviewFieldName))
						rows.Add(new TreeListRowInfo(node.Key, TreeListRowKind.Preview));
					// Popup editing adds no row here; RenderPopupEditForm covers that mode.
					if(node.Key == treeList.EditingNodeKey && treeList.EditMode == TreeListEditMode.EditForm)
						rows.Add(new TreeListRowInfo(node.Key, TreeListRowKind.EditForm));
				}
				return rows;
			}
		}
		public bool RenderPopupEditForm {
			get { return treeList.EditMode == TreeListEditMode.PopupEditForm && Data.GetNodeByKey(treeList.EditingNodeKey) != null; }
		}
		public bool IsColumnSortable(TreeListDataColumn column) {
			if(column == null) return false;
			switch(column.AllowSort) {
				case DefaultBoolean.True: return true;
				case DefaultBoolean.False: return false;
			}
			// Any AllowSort value other than True or False falls back to the tree-wide setting.
			return treeList.AllowSort;
		}
		public string GetEditorId(TreeListDataColumn column) {
			// The index is the column's position in the whole Columns collection, not among
			// visible columns: the third column of "tl" gives "tl_DXEditor2".
			return treeList.ClientID + "_DXEditor" + treeList.Columns.IndexOf(column);
		}
		// The markup of the node row and of all rows below it that belong to its subtree.
		public string GetPartialRenderResult(string nodeKey) {
			TreeListNode node = Data.GetNodeByKey(nodeKey);
			IList<TreeListRowInfo> rows = Rows;
			int start = rows.ToList().FindIndex(r => r.NodeKey == nodeKey);
			// A node that is not in the current page's rows renders as an empty string.
			if(node == null || start < 0) return string.Empty;
			return Render(w => {
				for(int i = start; i < rows.Count; i++) {
					TreeListNode rowNode = Data.GetNodeByKey(rows[i].NodeKey);
					// Rendering stops at the first row of a node outside the subtree: for rows A,
					// A-preview, A.1, B it writes the first three.
					if(rowNode != node && !rowNode.IsDescendantOf(node)) break;
					RenderRow(w, rows[i]);
				}
			});
		}
		public string GetFullRenderResult() {
			return Render(RenderTable);
		}
		public void RenderTable(HtmlTextWriter w) {
			w.Write("<table id=\"{0}\">", treeList.ClientID);
			w.Write("<tr class=\"header\">");
			foreach(TreeListColumn col in VisibleColumns) {
				TreeListDataColumn dataCol = col as TreeListDataColumn;
				string sort = dataCol != null && dataCol.IsSorted() ? (dataCol.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? " class=\"asc\"" : " class=\"desc\"") : "";
				w.Write("<th{1}>{0}</th>", HttpUtility.HtmlEncode(col.ToString()), sort);
			}
			w.Write("</tr>");
			foreach(TreeListRowInfo row in Rows)
				RenderRow(w, row);
			w.Write("</table>");
			if(Data.PageSize > 0)
				w.Write("<div class=\"pager\">{0}</div>", Data.PageIndex < 0 ? "All" : string.Format("Page {0} of {1}", Data.PageIndex + 1, Data.PageCount));
		}
		void RenderRow(HtmlTextWriter w, TreeListRowInfo row) {
			TreeListNode node = Data.GetNodeByKey(row.NodeKey);
			if(row.Kind == TreeListRowKind.Preview) {
				// The preview cell spans every visible column.
				w.Write("<tr class=\"preview\"><td colspan=\"{0}\">{1}</td></tr>", VisibleColumns.Count, HttpUtility.HtmlEncode(Convert.ToString(node.GetValue(treeList.PreviewFieldName))));
				return;
			}
			if(row.Kind == TreeListRowKind.EditForm) {
				w.Write("<tr class=\"editform\"><td colspan=\"{0}\">", VisibleColumns.Count);
				foreach(TreeListDataColumn col in VisibleColumns.OfType<TreeListDataColumn>())
					w.Write("<input id=\"{0}\" value=\"{1}\"/>", GetEditorId(col), HttpUtility.HtmlAttributeEncode(Convert.ToString(node.GetValue(col.FieldName))));
				w.Write("</td></tr>");
				return;
			}
			// The row id combines the client id and the encoded key; the focused node gets the
			// "focused" class.
			w.Write("<tr id=\"{0}_R-{1}\"{2}>", treeList.ClientID, HttpUtility.HtmlAttributeEncode(node.Key), node.Key == Data.FocusedNodeKey ? " class=\"focused\"" : "");
			bool first = true;
			foreach(TreeListColumn col in VisibleColumns) {
				w.Write("<td>");
				if(first) {
					// The first cell is indented by two dots per level (a level 2 node gets
					// "....") and then shows an expand marker when the node has children.
					w.Write(new string('.', node.Level * 2));
					if(node.HasChildren) w.Write(node.Expanded ? "[-] " : "[+] ");
					first = false;
				}
				TreeListDataColumn dataCol = col as TreeListDataColumn;
				if(dataCol != null)
					w.Write(HttpUtility.HtmlEncode(FormatValue(dataCol, node.GetValue(dataCol.FieldName))));
				w.Write("</td>");
			}
			w.Write("</tr>");
		}
		static string FormatValue(TreeListDataColumn col, object value) {
			string format = col.GetDisplayFormatString();
			if(value == null) return string.Empty;
			// A format without braces is wrapped as "{0:" + format + "}", so "N2" becomes
			// "{0:N2}". A null value gives empty text before any format is applied.
			return string.IsNullOrEmpty(format) ? Convert.ToString(value) : string.Format(format.Contains("{") ? format : "{0:" + format + "}", value);
		}
		static string Render(Action<HtmlTextWriter> render) {
			using(StringWriter sw = new StringWriter()) {
				using(HtmlTextWriter w = new HtmlTextWriter(sw))
					render(w);
				return sw.ToString();
			}
		}
	}
}
namespace DevExpress.Web.Rendering {
	using System.Linq;
	using DevExpress.Web.ASPxTreeList.Internal;

	public static class TreeListBuilderHelper {
		// The auxiliary rows that follow the node's data row.
		public static int GetAuxRowCount(TreeListRenderHelper renderHelper, string nodeKey) {
			// Only the current page's rows count, so the result is 0, 1 or 2: a preview row and/or
			// an edit-form row.
			return renderHelper.Rows.Count(r => r.NodeKey == nodeKey && r.Kind != TreeListRowKind.Data);
		}
	}
}
