/*
 * Keeps a tree of keyed nodes in a key index plus a root list, the set of expanded keys, and one
 * inferred type per field, and pages over root nodes. Every change (append, value set, expand,
 * page index or size) drops the cached visible list. GetVisibleNodes rebuilds that list on demand:
 * it sorts the roots by the tree list's sorted columns, takes the page's slice, and walks the
 * expanded subtrees depth-first, sorting each child level the same way. ValueComparer does the
 * per-column comparison.
 */
namespace DevExpress.Web.ASPxTreeList.Internal {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DevExpress.Data;
	using DevExpress.Data.Comparison;

	// Holds the nodes a caller appends, their expanded state, the focused node and paging.
	// Pages count root nodes; a page shows its root nodes with their expanded descendants.
	public class TreeListDataHelper {
		readonly ASPxTreeList treeList;
		readonly List<TreeListNode> rootNodes = new List<TreeListNode>();
		/// <summary>
		/// Every appended node is indexed here, so keys must be unique across the whole tree, not
		/// just among siblings.
		/// </summary>
		readonly Dictionary<string, TreeListNode> nodes = new Dictionary<string, TreeListNode>();
		readonly HashSet<string> expanded = new HashSet<string>();
		/// <summary>
		/// A field maps to null until it receives a non-null value; fieldOrder keeps the order in
		/// which fields were first seen.
		/// </summary>
		readonly Dictionary<string, Type> fields = new Dictionary<string, Type>();
		readonly List<string> fieldOrder = new List<string>();
		/// <summary>
		/// Null means stale; GetVisibleNodes rebuilds it on the next call.
		/// </summary>
		List<TreeListNode> visibleNodes;
		/// <summary>
		/// A pageIndex of -1 shows every root; a pageSize of zero or less turns paging off.
		/// </summary>
		int pageIndex, pageSize = 10;
		public TreeListDataHelper(ASPxTreeList treeList) { this.treeList = treeList; }
		public IList<TreeListNode> RootNodes { get { return rootNodes.AsReadOnly(); } }
		public IList<string> FieldNames { get { return fieldOrder.AsReadOnly(); } }
		/// <summary>
		/// Unknown fields give typeof(object), but a known field whose values have all been null
		/// gives null.
		/// </summary>
		public Type GetFieldType(string fieldName) { Type t; return fields.TryGetValue(fieldName, out t) ? t : typeof(object); }
		public string FocusedNodeKey { get; set; }
		public int PageIndex {
			// Reads past the end clamp to the last page: with 25 roots and size 10 there are 3
			// pages, so a stored 5 reads as 2, and -1 stays -1.
			get { return Math.Min(pageIndex, PageCount - 1); }
			set { pageIndex = Math.Max(-1, value); ResetVisibleData(); }
		}
		public int PageSize {
			get { return pageSize; }
			set { pageSize = value; ResetVisibleData(); }
		}
		/// <summary>
		/// This is a ceiling division: (25 + 9) / 10 = 3. Zero roots still count as one page.
		/// </summary>
		public int PageCount { get { return pageSize > 0 ? Math.Max(1, (rootNodes.Count + pageSize - 1) / pageSize) : 1; } }
		public bool PagerIsValidPageSize(int size) {
			int[] items = treeList.PageSizeItems;
			return size > 0 && (items == null || items.Length == 0 || Array.IndexOf(items, size) >= 0);
		}
		public bool PagerIsValidPageIndex(int index) {
			// An index of -1 (all pages) is valid only when the tree list allows showing all
			// pages.
			return index == -1 ? treeList.AllowShowAllPages : index >= 0 && index < PageCount;
		}
		public TreeListNode AppendNode(string key, TreeListNode parent) {
			if(key == null) throw new ArgumentNullException("key");
			if(nodes.ContainsKey(key)) throw new ArgumentException("Duplicate node key: " + key);
			TreeListNode node = new TreeListNode(treeList, key, parent);
			nodes.Add(key, node);
			// Roots keep appended order, and that order breaks ties in Sort.
			if(parent == null) rootNodes.Add(node); else parent.AddChild(node);
			ResetVisibleData();
			return node;
		}
		internal void OnNodeValueChanged(string fieldName, object value) {
			if(!fields.ContainsKey(fieldName)) {
				fields[fieldName] = value == null ? null : value.GetType();
				fieldOrder.Add(fieldName);
			} else if(fields[fieldName] == null && value != null)
				fields[fieldName] = value.GetType();
			ResetVisibleData();
		}
		public TreeListNode GetNodeByKey(string key) {
			TreeListNode node;
			return key != null && nodes.TryGetValue(key, out node) ? node : null;
		}
		public bool IsNodeExpanded(string key) { return key != null && expanded.Contains(key); }
		public void SetNodeExpanded(string key, bool value) {
			// Null or unknown keys are ignored, so the expanded set only ever holds existing keys.
			if(GetNodeByKey(key) == null) return;
			if(value) expanded.Add(key); else expanded.Remove(key);
			ResetVisibleData();
		}
		public void ResetVisibleData() { visibleNodes = null; }
		// The nodes shown on the current page, in display order (sorted within each level).
		public IList<TreeListNode> GetVisibleNodes() {
			if(visibleNodes == null) {
				visibleNodes = new List<TreeListNode>();
				// Sorting happens before paging, so each page is a slice of the fully sorted
				// roots.
				List<TreeListNode> roots = Sort(rootNodes);
				if(pageIndex >= 0 && pageSize > 0)
					roots = roots.Skip(Math.Min(pageIndex, PageCount - 1) * pageSize).Take(pageSize).ToList();
				foreach(TreeListNode node in roots)
					AddVisible(node);
			}
			return visibleNodes;
		}
		void AddVisible(TreeListNode node) {
			visibleNodes.Add(node);
			// Children of a collapsed node are skipped even when they are expanded themselves.
			if(IsNodeExpanded(node.Key))
				foreach(TreeListNode child in Sort(node.ChildNodes))
					AddVisible(child);
		}
		List<TreeListNode> Sort(IEnumerable<TreeListNode> list) {
			List<TreeListDataColumn> sorted = treeList.GetSortedColumns();
			List<TreeListNode> result = list.ToList();
			if(sorted.Count == 0) return result;
			// The appended order breaks ties, so equal nodes keep their order.
			Dictionary<TreeListNode, int> order = result.Select((n, i) => new { n, i }).ToDictionary(x => x.n, x => x.i);
			result.Sort((a, b) => {
				foreach(TreeListDataColumn col in sorted) {
					int res = ValueComparer.Compare(a.GetValue(col.FieldName), b.GetValue(col.FieldName));
					// The first sorted column that differs decides the order; Descending negates
					// its result.
					if(res != 0) return col.SortOrder == ColumnSortOrder.Descending ? -res : res;
				}
				return order[a].CompareTo(order[b]);
			});
			return result;
		}
	}
}
namespace DevExpress.Data.Comparison {
	using System;
	using System.Collections;

	public static class ValueComparer {
		// Nulls sort first; values of different types compare by their text.
		public static int Compare(object x, object y) {
			// Null and DBNull are equal to each other and come before every other value.
			if(x == null || x is DBNull) return y == null || y is DBNull ? 0 : -1;
			if(y == null || y is DBNull) return 1;
			// For values of the same runtime type, Comparer.Default is used, so that type must
			// implement IComparable.
			if(x.GetType() == y.GetType()) return Comparer.Default.Compare(x, y);
			// Mixed numeric types compare as doubles: an int 3 against a double 2.5 gives a
			// positive result.
			if(IsNumber(x) && IsNumber(y)) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
			return string.CompareOrdinal(x.ToString(), y.ToString());
		}
		static bool IsNumber(object v) {
			TypeCode c = Type.GetTypeCode(v.GetType());
			// The TypeCode range SByte..Decimal covers the integer types, Single, Double and
			// Decimal; Boolean and Char fall outside it.
			return c >= TypeCode.SByte && c <= TypeCode.Decimal;
		}
	}
}
