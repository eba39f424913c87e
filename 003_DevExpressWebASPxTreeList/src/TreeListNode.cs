/*
 * Holds a node's field values and children, while its expanded state lives in the owning tree
 * list's data helper under its key. Setting a value through the indexer reports the field to the
 * helper, which registers the field's type and clears the cached visible rows. The event argument
 * classes carry a node, and one of them adds a Cancel flag.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System;
	using System.Collections.Generic;

	public class TreeListNode {
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly List<TreeListNode> childNodes = new List<TreeListNode>();
		internal TreeListNode(ASPxTreeList treeList, string key, TreeListNode parentNode) {
			TreeList = treeList;
			Key = key;
			ParentNode = parentNode;
		}
		public ASPxTreeList TreeList { get; private set; }
		public string Key { get; private set; }
		public TreeListNode ParentNode { get; private set; }
		public IList<TreeListNode> ChildNodes { get { return childNodes.AsReadOnly(); } }
		public bool HasChildren { get { return childNodes.Count > 0; } }
		/// <summary>
		/// The level is recomputed by walking up the parents on each call: a root is 0 and a
		/// grandchild is 2.
		/// </summary>
		public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }
		public bool Expanded {
			get { return TreeList.TreeDataHelper.IsNodeExpanded(Key); }
			set { TreeList.TreeDataHelper.SetNodeExpanded(Key, value); }
		}
		public object this[string fieldName] {
			get { return GetValue(fieldName); }
			set {
				values[fieldName] = value;
				TreeList.TreeDataHelper.OnNodeValueChanged(fieldName, value);
			}
		}
		public object GetValue(string fieldName) {
			object value;
			// A null or never-set field name reads the same as a stored null.
			return fieldName != null && values.TryGetValue(fieldName, out value) ? value : null;
		}
		internal void AddChild(TreeListNode node) { childNodes.Add(node); }
		/// <summary>
		/// Only proper ancestors match, so a node is not its own descendant.
		/// </summary>
		internal bool IsDescendantOf(TreeListNode node) {
			for(TreeListNode parent = ParentNode; parent != null; parent = parent.ParentNode)
				if(parent == node) return true;
			return false;
		}
	}

	public class TreeListNodeEventArgs : EventArgs {
		public TreeListNodeEventArgs(TreeListNode node) { Node = node; }
		public TreeListNode Node { get; private set; }
	}
	public class TreeListNodeCancelEventArgs : TreeListNodeEventArgs {
		public TreeListNodeCancelEventArgs(TreeListNode node) : base(node) { }
		public bool Cancel { get; set; }
	}
	public delegate void TreeListNodeEventHandler(object sender, TreeListNodeEventArgs e);
	public delegate void TreeListNodeCancelEventHandler(object sender, TreeListNodeCancelEventArgs e);
}
