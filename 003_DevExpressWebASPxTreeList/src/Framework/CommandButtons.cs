/*
 * Defines the Update and Cancel command buttons, and the user-defined custom buttons with the
 * collection that holds them. Custom buttons keep ID, Text and Visible in the base property store,
 * where each has a default, and they add their Image to the view state objects, so image settings
 * survive a postback with the button. Each property setter calls Changed. When a button is
 * inserted, the collection calls Changed, and its OnChanged reports the owning column to the
 * column's owner control if that control implements IWebColumnsOwner.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.ComponentModel;
	using System.Web.UI;
	using DevExpress.Web.Internal;

	// Update and Cancel show while a node is edited, so they are visible unless turned off.
	public class TreeListCommandColumnUpdateButton : TreeListCommandColumnButton {
		/// <summary>
		/// The public constructor fixes the type as Update; the protected one lets Cancel reuse
		/// this Visible override with its own button type.
		/// </summary>
		public TreeListCommandColumnUpdateButton(TreeListCommandColumn column) : this(column, TreeListCommandColumnButtonType.Update) { }
		protected TreeListCommandColumnUpdateButton(TreeListCommandColumn column, TreeListCommandColumnButtonType type) : base(column, type) { }
		[DefaultValue(true), NotifyParentProperty(true)]
		public override bool Visible {
			get { return GetBoolProperty("Visible", true); }
			set {
				// Only a real change is stored and reported, so assigning the current value raises
				// no Changed.
				if(value != Visible) {
					SetBoolProperty("Visible", true, value);
					Changed();
				}
			}
		}
	}
	public class TreeListCommandColumnCancelButton : TreeListCommandColumnUpdateButton {
		public TreeListCommandColumnCancelButton(TreeListCommandColumn column) : base(column, TreeListCommandColumnButtonType.Cancel) { }
	}

	public class TreeListCommandColumnCustomButton : CollectionItem {
		/// <summary>
		/// Created once and never replaced; Assign copies into this instance instead of swapping
		/// it.
		/// </summary>
		ImageProperties image = new ImageProperties();
		[DefaultValue(""), NotifyParentProperty(true)]
		public string ID {
			get { return GetStringProperty("ID", string.Empty); }
			// A null ID is stored as an empty string, so the string indexer compares against ""
			// rather than null.
			set { SetStringProperty("ID", string.Empty, value ?? string.Empty); Changed(); }
		}
		[DefaultValue(""), NotifyParentProperty(true), Localizable(true)]
		public string Text {
			get { return GetStringProperty("Text", string.Empty); }
			set { SetStringProperty("Text", string.Empty, value ?? string.Empty); Changed(); }
		}
		[DefaultValue(true), NotifyParentProperty(true)]
		public bool Visible {
			get { return GetBoolProperty("Visible", true); }
			set { SetBoolProperty("Visible", true, value); Changed(); }
		}
		[NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty)]
		public ImageProperties Image { get { return image; } }
		protected override IStateManager[] GetStateManagedObjects() {
			// Adding Image to the base objects makes its Url, text and size take part in saving
			// and loading view state.
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { Image });
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			TreeListCommandColumnCustomButton src = source as TreeListCommandColumnCustomButton;
			// A source of another type copies only the base item state.
			if(src == null) return;
			ID = src.ID;
			Text = src.Text;
			Visible = src.Visible;
			Image.Assign(src.Image);
		}
		/// <summary>
		/// Falls back to ID when Text is empty, and gives "" when both are empty.
		/// </summary>
		public override string ToString() { return Text.Length > 0 ? Text : ID; }
	}
	public class TreeListCommandColumnCustomButtonCollection : Collection {
		/// <summary>
		/// No owner control is passed to the base; changes reach the control through Column
		/// instead.
		/// </summary>
		public TreeListCommandColumnCustomButtonCollection(TreeListCommandColumn column) : base(null) { Column = column; }
		public TreeListCommandColumn Column { get; private set; }
		public new TreeListCommandColumnCustomButton this[int index] { get { return (TreeListCommandColumnCustomButton)List[index]; } }
		public TreeListCommandColumnCustomButton this[string id] {
			get {
				// Linear search in collection order with case-sensitive equality: the first match
				// wins, and no match gives null.
				foreach(TreeListCommandColumnCustomButton button in this)
					if(button.ID == id) return button;
				return null;
			}
		}
		public TreeListCommandColumnCustomButton Add(string id, string text) {
			// An ID already in use is added anyway, and the string indexer then keeps returning
			// the earlier button.
			TreeListCommandColumnCustomButton button = new TreeListCommandColumnCustomButton { ID = id, Text = text };
			List.Add(button);
			return button;
		}
		protected override System.Type GetKnownType() { return typeof(TreeListCommandColumnCustomButton); }
		protected override void OnInsertComplete(int index, object value) {
			base.OnInsertComplete(index, value);
			Changed();
		}
		protected override void OnChanged() {
			// With no column, or an owner that is not an IWebColumnsOwner, the change is not
			// reported anywhere.
			IWebColumnsOwner owner = Column != null ? Column.OwnerControl as IWebColumnsOwner : null;
			if(owner != null) owner.OnColumnChanged(Column);
		}
		public override string ToString() { return string.Empty; }
	}
}
