/*
 * Defines a tree list column that shows command buttons instead of data. It has five fixed buttons
 * (edit, new, delete, update and cancel) plus a collection of custom buttons. The constructor
 * builds every button, and the column keeps them for its lifetime behind read-only properties.
 * Column-level setters write to the base property store and call OnColumnChanged when the value
 * differs, while each button's own setters call Changed. Assign and GetStateManagedObjects walk
 * the same set of child objects, so copying and view state tracking cover every button and the
 * custom collection.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DevExpress.Utils;
	using DevExpress.Utils.Design;
	using DevExpress.Web.Internal;

	public class TreeListCommandColumn : TreeListColumn {
		/// <summary>
		/// These fields are assigned only in the constructor, so the getters below always return
		/// the same instances.
		/// </summary>
		TreeListCommandColumnButton editButton, newButton;
		TreeListCommandColumnButton deleteButton, updateButton, cancelButton;
		TreeListCommandColumnCustomButtonCollection customButtons;
		/// <summary>
		/// Chains with an empty caption, which GetCaption turns into "#".
		/// </summary>
		public TreeListCommandColumn() : this(string.Empty) { }
		public TreeListCommandColumn(string caption) {
			this.editButton = new TreeListCommandColumnButton(this, TreeListCommandColumnButtonType.Edit);
			this.newButton = new TreeListCommandColumnButton(this, TreeListCommandColumnButtonType.New);
			this.deleteButton = new TreeListCommandColumnButton(this, TreeListCommandColumnButtonType.Delete);
			// Update and cancel use their own subclasses, while edit, new and delete share the
			// base button class and differ only by type value.
			this.updateButton = new TreeListCommandColumnUpdateButton(this);
			this.cancelButton = new TreeListCommandColumnCancelButton(this);
			Caption = caption;
			this.customButtons = new TreeListCommandColumnCustomButtonCollection(this);
		}
		#region Properties
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnEditButton"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton EditButton {
			get { return editButton; }
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnNewButton"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton NewButton {
			get { return newButton; }
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnDeleteButton"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton DeleteButton {
			get { return deleteButton; }
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnUpdateButton"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton UpdateButton {
			get { return updateButton; }
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnCancelButton"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public TreeListCommandColumnButton CancelButton {
			get { return cancelButton; }
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnButtonType"), 
		DefaultValue(ButtonType.Link)
		]
		public ButtonType ButtonType {
			// With nothing stored, ButtonType reads as Link.
			get { return (ButtonType)GetEnumProperty("ButtonType", ButtonType.Link); }
			set {
				if(value != ButtonType) {
					SetEnumProperty("ButtonType", ButtonType.Link, value);
					// Column-level settings notify through OnColumnChanged, whereas the button
					// objects notify through Changed.
					OnColumnChanged();
				}
			}
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnShowNewButtonInHeader"),
		DefaultValue(false)
		]
		public bool ShowNewButtonInHeader {
			// Defaults to false; like ButtonType, it raises OnColumnChanged only when the value
			// differs.
			get { return GetBoolProperty("ShowNewButtonInHeader", false); }
			set {
				if(value != ShowNewButtonInHeader) {
					SetBoolProperty("ShowNewButtonInHeader", false, value);
					OnColumnChanged();
				}
			}
		}
		[
		NotifyParentProperty(true), AutoFormatDisable,
		Category("Buttons"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnCustomButtons"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),	MergableProperty(false),
		TypeConverter(typeof(UniversalCollectionTypeConverter))
		]
		public TreeListCommandColumnCustomButtonCollection CustomButtons {
			get { return customButtons; }
		}
		#endregion
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			TreeListCommandColumn info = source as TreeListCommandColumn;
			// When the source is another column type, only the base copy runs.
			if(info == null) return;
			// Buttons are copied into the existing instances rather than replaced, so the objects
			// returned by these properties stay the same.
			EditButton.Assign(info.EditButton);
			NewButton.Assign(info.NewButton);
			DeleteButton.Assign(info.DeleteButton);
			UpdateButton.Assign(info.UpdateButton);
			CancelButton.Assign(info.CancelButton);
			ShowNewButtonInHeader = info.ShowNewButtonInHeader;
			ButtonType = info.ButtonType;
			// Custom buttons are copied as a collection into this column's own collection.
			CustomButtons.Assign(info.CustomButtons);
		}
		/// <summary>
		/// Merges the five buttons and the custom collection with the base list so their state is
		/// tracked, saved and loaded with the column. A new child object needs adding both here and
		/// in Assign.
		/// </summary>
		protected override IStateManager[] GetStateManagedObjects() {
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { EditButton, NewButton, 
					DeleteButton, UpdateButton, CancelButton, CustomButtons });
		}
		/// <summary>
		/// A null or empty Caption yields "#". For example, a column built with the parameterless
		/// constructor returns "#".
		/// </summary>
		protected internal override string GetCaption() {
			if(!string.IsNullOrEmpty(Caption))
				return Caption;
			return "#";
		}
	}
	/// <summary>
	/// One button of a command column. Its kind is fixed at construction, and its image, styles,
	/// text and visibility are copied by Assign and tracked through view state.
	/// </summary>
	public class TreeListCommandColumnButton : PropertiesBase {
		/// <summary>
		/// Set only in the constructor; Type exposes it read-only and hidden from the designer.
		/// </summary>
		TreeListCommandColumnButtonType type;
		ImageProperties image;
		ButtonControlStyles styles;
		public TreeListCommandColumnButton(TreeListCommandColumn column, TreeListCommandColumnButtonType type)
			: base(column) { 
			this.type = type; 
			this.image = new ImageProperties();
			// Styles are bound to column.TreeList here, so a null column throws at construction.
			this.styles = new ButtonControlStyles(column.TreeList);
		}
		#region Properties
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeListCommandColumnButtonType Type { get { return type; } }
		[
		Category("Appearance"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnButtonImage"),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public ImageProperties Image { get { return image; } }
		[
		Category("Appearance"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnButtonStyles"),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public ButtonControlStyles Styles { get { return styles; } }
		[
		Category("Appearance"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnButtonText"),
		NotifyParentProperty(true),
		Localizable(true), DefaultValue("")
		]
		public string Text {
			// Text defaults to empty, and the setter raises Changed only when the text actually
			// changes.
			get { return GetStringProperty("Text", string.Empty); }
			set {
				if(value != Text) {
					SetStringProperty("Text", string.Empty, value);
					Changed();
				}
			}
		}
		[
		Category("Appearance"), DevExpressWebASPxTreeListLocalizedDescription("TreeListCommandColumnButtonVisible"),
		NotifyParentProperty(true), DefaultValue(false)
		]
		public virtual bool Visible {
			// Defaults to false. It is virtual, so a subclass can supply its own rule.
			get { return GetBoolProperty("Visible", false); }
			set {
				if(value != Visible) {
					SetBoolProperty("Visible", false, value);
					Changed();
				}
			}
		}
		#endregion
		/// <summary>
		/// Owner cast to the command column; yields null if the owner is another type.
		/// </summary>
		protected TreeListCommandColumn Column { get { return Owner as TreeListCommandColumn; } }
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			TreeListCommandColumnButton info = source as TreeListCommandColumnButton;
			// A source that is not a command button gets only the base copy.
			if(info == null) return;
			Image.Assign(info.Image);
			// Styles use CopyFrom and Image uses Assign, and both copy into the existing objects.
			Styles.CopyFrom(info.Styles);
			Visible = info.Visible;
			Text = info.Text;
		}
		protected override IStateManager[] GetStateManagedObjects() {
			// Adds Image and Styles to the base state objects so their settings follow the
			// button's own properties through view state.
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { Image, Styles });
		}
		public override string ToString() {
			// Returns empty for every button, whatever its Type or Text.
			return string.Empty;
		}
	}
}
