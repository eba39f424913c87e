/*
 * Base class for callback commands. The constructor that takes arguments parses them through
 * ReadArguments before the derived constructor body runs. Execute then changes the tree list
 * through its data and render helpers. GetCallbackResult returns a Hashtable of values for the
 * client, which holds either the full table markup or a partial row update.
 */
namespace DevExpress.Web.ASPxTreeList.Internal {
	using System.Collections;

	public abstract class TreeListCommand {
		readonly ASPxTreeList treeList;
		/// <summary>
		/// This form skips ReadArguments completely, so commands built this way start with no
		/// parsed arguments.
		/// </summary>
		protected TreeListCommand(ASPxTreeList treeList) { this.treeList = treeList; }
		protected TreeListCommand(ASPxTreeList treeList, string args) : this(treeList) {
			// Null becomes "", so ReadArguments overrides can split or trim without checking for
			// null.
			ReadArguments(args ?? string.Empty);
		}
		public ASPxTreeList TreeList { get { return treeList; } }
		protected TreeListRenderHelper RenderHelper { get { return treeList.RenderHelper; } }
		protected TreeListDataHelper TreeDataHelper { get { return treeList.TreeDataHelper; } }
		/// <summary>
		/// Partial updates are off unless a derived command overrides this.
		/// </summary>
		public virtual bool PartialUpdatePossible { get { return false; } }
		protected abstract void ReadArguments(string args);
		public abstract void Execute();
		// The full result: the whole table is rendered again.
		public virtual IDictionary GetCallbackResult() {
			Hashtable result = new Hashtable();
			result["html"] = RenderHelper.GetFullRenderResult();
			return result;
		}
		// The client removes removeCount rows from the node's row on and inserts html there.
		protected IDictionary CreatePartialCallbackResult(string nodeKey, string html, int removeCount) {
			Hashtable result = new Hashtable();
			result["nodeKey"] = nodeKey;
			result["html"] = html;
			result["removeCount"] = removeCount;
			return result;
		}
	}
	public abstract class TreeListNodeCommand : TreeListCommand {
		string nodeKey;
		protected TreeListNodeCommand(ASPxTreeList treeList, string args) : base(treeList, args) { }
		public string NodeKey { get { return nodeKey; } }
		/// <summary>
		/// Surrounding whitespace is trimmed; empty arguments give an empty key.
		/// </summary>
		protected override void ReadArguments(string args) { nodeKey = args.Trim(); }
	}
}
