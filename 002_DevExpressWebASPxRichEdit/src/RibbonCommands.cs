/*
 * Builds server-side ribbon items, each rendered as a span carrying a client command name and
 * number for script to act on. RERCommandBase keeps shared caption, tooltip, access key, group and
 * size settings in the item's property store and drives rendering. Render calls PrepareItems,
 * writes the outer span and its data attributes, then calls RenderContents, which each subclass
 * overrides to add its own markup. Galleries, combo boxes and drop-downs fill empty lists from
 * presets or defaults. Nested lists and editor properties join the item's view state through
 * GetStateManagedObjects.
 */
namespace DevExpress.Web {
	public enum RibbonItemSize { Small, Large }
}
namespace DevExpress.Web.ASPxRichEdit.Internal {
	using System.Web.UI.WebControls;
	/// <summary>
	/// Render writes both the name and the integer value; for example, ApplyTableStyle renders as
	/// data-command-id="3". Inserting or reordering members changes every number after that point.
	/// </summary>
	public enum RichEditClientCommand {
		None, ChangeHeaderOffset, ChangeFooterOffset, ApplyTableStyle,
		ToggleFirstRow, ToggleLastRow, ToggleBandedRows, ToggleFirstColumn, ToggleLastColumn, ToggleBandedColumn,
		ChangeTableBorderStyleRepositoryItem, ChangeTableBorderWidthRepositoryItem, ChangeTableBorderColorRepositoryItem,
		ToggleTableCellsBottomBorder, ToggleTableCellsTopBorder, ToggleTableCellsLeftBorder, ToggleTableCellsRightBorder,
		ToggleTableCellNoBorder, ToggleTableCellAllBorders, ToggleTableCellOutsideBorders, ToggleTableCellInsideBorders,
		ToggleTableCellInsideHorizontalBorders, ToggleTableCellInsideVerticalBorders, ToggleShowTableGridLines
	}
	public static class RichEditPresetStylesHelper {
		/// <summary>
		/// Fixed pixel sizes for preset style items: 72 wide, and 52 high for table styles.
		/// </summary>
		public static readonly Unit PresetStyleItemWidth = Unit.Pixel(72);
		public static readonly Unit PresetTableStyleItemHeight = Unit.Pixel(52);
		/// <summary>
		/// The seven table style names offered for ApplyTableStyle, in display order.
		/// </summary>
		static readonly string[] presetTableStyles = { "Table Normal", "Table Grid", "Plain Table 1", "Plain Table 2", "Grid Table Light", "Grid Table 1 Light", "List Table 1 Light" };
		/// <summary>Style names a gallery bound to the command offers; empty for other commands.</summary>
		public static string[] GetPresetStyleNames(RichEditClientCommand command) {
			// Returns a clone so callers such as a gallery cannot change the shared array; any
			// other command gets a new empty array.
			return command == RichEditClientCommand.ApplyTableStyle ? (string[])presetTableStyles.Clone() : new string[0];
		}
	}
}
namespace DevExpress.Web.ASPxRichEdit {
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DevExpress.Web.ASPxRichEdit.Internal;
	using DevExpress.Web.Internal;
	/// <summary>
	/// A ribbon item bound to a client command. Text, ToolTip and AccessKey fall back to the
	/// Default* values (the localized texts) while not set.
	/// </summary>
	public abstract class RERCommandBase : CollectionItem {
		/// <summary>
		/// Items start Small unless a subclass passes another size.
		/// </summary>
		protected RERCommandBase() : this(RibbonItemSize.Small) { }
		protected RERCommandBase(RibbonItemSize size) { Size = size; }
		/// <summary>
		/// Each concrete item fixes its command and its fallback caption; ClientCommand exposes the
		/// command read-only.
		/// </summary>
		protected abstract RichEditClientCommand Command { get; }
		protected abstract string DefaultText { get; }
		/// <summary>
		/// Without an override, an unset tooltip shows the same text as the caption.
		/// </summary>
		protected virtual string DefaultToolTip { get { return DefaultText; } }
		protected virtual string DefaultAccessKey { get { return string.Empty; } }
		protected virtual string ImageName { get { return string.Empty; } }
		[Browsable(false)]
		public RichEditClientCommand ClientCommand { get { return Command; } }
		[DefaultValue(""), Localizable(true), NotifyParentProperty(true)]
		public string Text {
			// Unset or empty reads back as DefaultText, so setting "" restores the default caption
			// instead of hiding it. For example, with DefaultText "Borders" and Text "", the item
			// shows "Borders".
			get { return Fallback(GetStringProperty("Text", string.Empty), DefaultText); }
			set { SetStringProperty("Text", string.Empty, value); Changed(); }
		}
		[DefaultValue(""), Localizable(true), NotifyParentProperty(true)]
		public string ToolTip {
			get { return Fallback(GetStringProperty("ToolTip", string.Empty), DefaultToolTip); }
			set { SetStringProperty("ToolTip", string.Empty, value); Changed(); }
		}
		[DefaultValue(""), NotifyParentProperty(true)]
		public string AccessKey {
			get { return Fallback(GetStringProperty("AccessKey", string.Empty), DefaultAccessKey); }
			set { SetStringProperty("AccessKey", string.Empty, value); Changed(); }
		}
		[DefaultValue(false), NotifyParentProperty(true)]
		public bool BeginGroup {
			get { return GetBoolProperty("BeginGroup", false); }
			set { SetBoolProperty("BeginGroup", false, value); Changed(); }
		}
		[DefaultValue(RibbonItemSize.Small), NotifyParentProperty(true)]
		public RibbonItemSize Size {
			get { return (RibbonItemSize)GetEnumProperty("Size", RibbonItemSize.Small); }
			set { SetEnumProperty("Size", RibbonItemSize.Small, value); Changed(); }
		}
		/// <summary>
		/// Treats null and empty alike.
		/// </summary>
		static string Fallback(string value, string defaultValue) { return string.IsNullOrEmpty(value) ? defaultValue : value; }
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERCommandBase src = source as RERCommandBase;
			if(src == null) return;
			// Copies the raw stored strings, not the getters' fallbacks. A source with no text of
			// its own therefore leaves the target on its own DefaultText instead of fixing the
			// source's default into it.
			Text = src.GetStringProperty("Text", string.Empty);
			ToolTip = src.GetStringProperty("ToolTip", string.Empty);
			AccessKey = src.GetStringProperty("AccessKey", string.Empty);
			BeginGroup = src.BeginGroup;
			Size = src.Size;
		}
		protected virtual string ItemKind { get { return "button"; } }
		/// <summary>Called before rendering: lets an item fill the entries it offers.</summary>
		protected virtual void PrepareItems() { }
		public void Render(HtmlTextWriter writer) {
			// Runs first so that lists filled on demand exist before RenderContents writes them.
			PrepareItems();
			// HtmlTextWriter queues attributes for the next RenderBeginTag, so all of these land
			// on the span below. For example, a gallery with BeginGroup gets class="rer-gallery
			// rer-begin-group".
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "rer-" + ItemKind + (BeginGroup ? " rer-begin-group" : string.Empty));
			writer.AddAttribute("data-command", Command.ToString());
			writer.AddAttribute("data-command-id", ((int)Command).ToString(CultureInfo.InvariantCulture));
			// The lower-cased enum name: "small" or "large".
			writer.AddAttribute("data-size", Size.ToString().ToLowerInvariant());
			// An empty access key, image or tooltip is left out rather than written as an empty
			// attribute.
			if(!string.IsNullOrEmpty(AccessKey)) writer.AddAttribute("data-keytip", AccessKey);
			if(!string.IsNullOrEmpty(ImageName)) writer.AddAttribute("data-image", ImageName);
			if(!string.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			RenderContents(writer);
			writer.RenderEndTag();
		}
		public string GetHtml() {
			using(StringWriter sw = new StringWriter(CultureInfo.InvariantCulture)) {
				// An empty tab string keeps the returned markup free of indentation.
				Render(new HtmlTextWriter(sw, string.Empty));
				return sw.ToString();
			}
		}
		/// <summary>
		/// Default contents are the caption as HTML-encoded text in a label; subclasses call this
		/// before or after their own markup.
		/// </summary>
		protected virtual void RenderContents(HtmlTextWriter writer) {
			writer.RenderBeginTag(HtmlTextWriterTag.Label);
			writer.WriteEncodedText(Text);
			writer.RenderEndTag();
		}
	}
	public class RERCommandCollection : Collection {
		public RERCommandCollection() : base() { }
		public RERCommandCollection(IWebControlObject owner) : base(owner) { }
		/// <summary>
		/// Typed indexer; entries of any RERCommandBase subclass may be mixed, including drop-downs
		/// with their own lists.
		/// </summary>
		public new RERCommandBase this[int index] { get { return (RERCommandBase)List[index]; } }
		protected override System.Type GetKnownType() { return typeof(RERCommandBase); }
	}
	public abstract class RERSpinEditCommandBase : RERCommandBase {
		readonly SpinEditProperties propertiesSpinEdit;
		/// <summary>
		/// Created once with this item passed in; the field is readonly, so Assign copies into it
		/// rather than replacing it.
		/// </summary>
		protected RERSpinEditCommandBase() { propertiesSpinEdit = new SpinEditProperties(this); }
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
		public SpinEditProperties PropertiesSpinEdit { get { return propertiesSpinEdit; } }
		protected override string ItemKind { get { return "spinedit"; } }
		protected override IStateManager[] GetStateManagedObjects() {
			// Merges the spin properties into the item's state-managed objects so their changes
			// are tracked and saved with the item.
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { PropertiesSpinEdit });
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERSpinEditCommandBase src = source as RERSpinEditCommandBase;
			if(src != null) PropertiesSpinEdit.Assign(src.PropertiesSpinEdit);
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			base.RenderContents(writer);
			SpinEditProperties p = PropertiesSpinEdit;
			// These attributes are queued after the label has rendered, so they attach to the
			// input, not the label.
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "number");
			// min and max are written only when HasRange is true; step and data-decimals are
			// always written.
			if(p.HasRange) {
				writer.AddAttribute("min", p.MinValue.ToString(CultureInfo.InvariantCulture));
				writer.AddAttribute("max", p.MaxValue.ToString(CultureInfo.InvariantCulture));
			}
			// Invariant culture keeps numbers in script-readable form: an increment of 0.5 renders
			// as "0.5" under any page culture.
			writer.AddAttribute("step", p.Increment.ToString(CultureInfo.InvariantCulture));
			writer.AddAttribute("data-decimals", p.DecimalPlaces.ToString(CultureInfo.InvariantCulture));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}
	}
	public abstract class RERCheckBoxCommandBase : RERCommandBase {
		[DefaultValue(false), NotifyParentProperty(true)]
		public bool Checked {
			get { return GetBoolProperty("Checked", false); }
			set { SetBoolProperty("Checked", false, value); Changed(); }
		}
		protected override string ItemKind { get { return "checkbox"; } }
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERCheckBoxCommandBase src = source as RERCheckBoxCommandBase;
			if(src != null) Checked = src.Checked;
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			// The check box input renders before the caption label, the reverse of the spin
			// editor's order.
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
			// The checked attribute is written only when Checked is true.
			if(Checked) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			base.RenderContents(writer);
		}
	}
	/// <summary>Gallery whose items are the preset styles of its command, filled while it has none.</summary>
	public abstract class RERGalleryBarCommandBase : RERCommandBase {
		/// <summary>
		/// A readonly list: Assign copies entries into it, and view state covers it through
		/// GetStateManagedObjects.
		/// </summary>
		readonly ListEditItemCollection items = new ListEditItemCollection();
		protected virtual Unit DefaultImageHeight { get { return Unit.Empty; } }
		protected virtual Unit DefaultImageWidth { get { return Unit.Empty; } }
		public Unit ImageHeight {
			// Falls back to the virtual default while unset; both defaults are Unit.Empty unless
			// overridden.
			get { return (Unit)GetObjectProperty("ImageHeight", DefaultImageHeight); }
			set { SetObjectProperty("ImageHeight", DefaultImageHeight, value); Changed(); }
		}
		public Unit ImageWidth {
			get { return (Unit)GetObjectProperty("ImageWidth", DefaultImageWidth); }
			set { SetObjectProperty("ImageWidth", DefaultImageWidth, value); Changed(); }
		}
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ListEditItemCollection Items { get { return items; } }
		protected override string ItemKind { get { return "gallery"; } }
		protected override void PrepareItems() {
			// Fills only while empty, so markup-defined items are kept and repeated renders don't
			// add the presets twice. ApplyTableStyle gets seven items whose text and value are
			// both the style name; other commands get none.
			if(Items.Count == 0)
				foreach(string name in RichEditPresetStylesHelper.GetPresetStyleNames(Command))
					Items.Add(name, name);
		}
		protected override IStateManager[] GetStateManagedObjects() {
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { Items });
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERGalleryBarCommandBase src = source as RERGalleryBarCommandBase;
			if(src == null) return;
			ImageHeight = src.ImageHeight;
			ImageWidth = src.ImageWidth;
			Items.Assign(src.Items);
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			base.RenderContents(writer);
			// Each item renders as a div sized by ImageWidth and ImageHeight, with data-value
			// carrying the item's value in invariant form.
			foreach(ListEditItem item in Items) {
				writer.AddStyleAttribute(HtmlTextWriterStyle.Width, ImageWidth.ToString(CultureInfo.InvariantCulture));
				writer.AddStyleAttribute(HtmlTextWriterStyle.Height, ImageHeight.ToString(CultureInfo.InvariantCulture));
				writer.AddAttribute("data-value", System.Convert.ToString(item.Value, CultureInfo.InvariantCulture));
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				writer.WriteEncodedText(item.Text);
				writer.RenderEndTag();
			}
		}
	}
	/// <summary>Combo box: when Items is empty at render time, it takes DefaultItems (if any).</summary>
	public abstract class RERComboBoxCommandBase : RERCommandBase {
		readonly ListEditItemCollection items = new ListEditItemCollection();
		protected virtual int DefaultWidth { get { return 0; } }
		/// <summary>
		/// Null means no fallback list; PrepareItems then leaves Items empty, and the select
		/// renders with no options.
		/// </summary>
		protected virtual ListEditItemCollection DefaultItems { get { return null; } }
		[DefaultValue(0), NotifyParentProperty(true)]
		public int Width {
			get { return GetIntProperty("Width", DefaultWidth); }
			// The value passes through CommonUtils.CheckNegativeValue before being stored; 0 is
			// the default and renders no width style.
			set { CommonUtils.CheckNegativeValue(value, "Width"); SetIntProperty("Width", DefaultWidth, value); Changed(); }
		}
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ListEditItemCollection Items { get { return items; } }
		protected override string ItemKind { get { return "combobox"; } }
		protected override void PrepareItems() {
			// Copies DefaultItems only while Items is empty; a list filled from markup or an
			// earlier render is kept.
			if(Items.Count != 0) return;
			ListEditItemCollection defaultItems = DefaultItems;
			if(defaultItems != null) Items.Assign(defaultItems);
		}
		protected override IStateManager[] GetStateManagedObjects() {
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { Items });
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERComboBoxCommandBase src = source as RERComboBoxCommandBase;
			if(src == null) return;
			Width = src.Width;
			Items.Assign(src.Items);
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			base.RenderContents(writer);
			// The style is queued after the label, so it attaches to the select; for example,
			// Width 120 gives width:120px.
			if(Width > 0) writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Unit.Pixel(Width).ToString(CultureInfo.InvariantCulture));
			writer.RenderBeginTag(HtmlTextWriterTag.Select);
			foreach(ListEditItem item in Items) {
				writer.AddAttribute(HtmlTextWriterAttribute.Value, System.Convert.ToString(item.Value, CultureInfo.InvariantCulture));
				writer.RenderBeginTag(HtmlTextWriterTag.Option);
				writer.WriteEncodedText(item.Text);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
	public abstract class RERColorCommandBase : RERCommandBase {
		protected RERColorCommandBase() : base() { }
		protected RERColorCommandBase(RibbonItemSize size) : base(size) { }
		/// <summary>
		/// Defaults are an empty caption, Color.Empty and an empty value unless a subclass
		/// overrides them.
		/// </summary>
		protected virtual string DefaultAutomaticColorItemCaption { get { return string.Empty; } }
		protected virtual Color DefaultAutomaticColor { get { return Color.Empty; } }
		protected virtual string DefaultAutomaticColorItemValue { get { return string.Empty; } }
		public string AutomaticColorItemCaption {
			get { return GetStringProperty("AutomaticColorItemCaption", DefaultAutomaticColorItemCaption); }
			set { SetStringProperty("AutomaticColorItemCaption", DefaultAutomaticColorItemCaption, value); Changed(); }
		}
		public Color AutomaticColor {
			get { return (Color)GetObjectProperty("AutomaticColor", DefaultAutomaticColor); }
			set { SetObjectProperty("AutomaticColor", DefaultAutomaticColor, value); Changed(); }
		}
		public string AutomaticColorItemValue {
			get { return GetStringProperty("AutomaticColorItemValue", DefaultAutomaticColorItemValue); }
			set { SetStringProperty("AutomaticColorItemValue", DefaultAutomaticColorItemValue, value); Changed(); }
		}
		protected override string ItemKind { get { return "color"; } }
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERColorCommandBase src = source as RERColorCommandBase;
			if(src == null) return;
			AutomaticColorItemCaption = src.AutomaticColorItemCaption;
			AutomaticColor = src.AutomaticColor;
			AutomaticColorItemValue = src.AutomaticColorItemValue;
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			base.RenderContents(writer);
			// Value and background are queued after the label, so they attach to the caption span
			// below.
			writer.AddAttribute("data-value", AutomaticColorItemValue);
			// ColorTranslator.ToHtml gives a CSS-usable form, a color name for named colors or
			// #RRGGBB hex otherwise.
			writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, ColorTranslator.ToHtml(AutomaticColor));
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.WriteEncodedText(AutomaticColorItemCaption);
			writer.RenderEndTag();
		}
	}
	/// <summary>Drop-down button; its Items are filled by FillItems the first time they are read.</summary>
	public abstract class RERDropDownCommandBase : RERCommandBase {
		/// <summary>
		/// Stays null until Items is first read, so FillItems runs once, on that first access.
		/// </summary>
		RERCommandCollection items;
		protected RERDropDownCommandBase() : base() { }
		protected RERDropDownCommandBase(RibbonItemSize size) : base(size) { }
		/// <summary>
		/// Subclasses may change this default; a stored value takes precedence over it.
		/// </summary>
		protected virtual bool DefaultDropDownMode { get { return true; } }
		/// <summary>True: the whole button opens the list; false: the button runs its command and an arrow opens the list.</summary>
		public bool DropDownMode {
			get { return GetBoolProperty("DropDownMode", DefaultDropDownMode); }
			set { SetBoolProperty("DropDownMode", DefaultDropDownMode, value); Changed(); }
		}
		[PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public RERCommandCollection Items {
			get {
				if(items == null) {
					items = new RERCommandCollection();
					// FillItems runs before tracking is switched on for the new list.
					FillItems();
					// If this item already tracks view state, the new list starts tracking too, so
					// later changes to it are saved.
					if(IsTrackingViewState) ((IStateManager)items).TrackViewState();
				}
				return items;
			}
		}
		protected virtual void FillItems() { }
		protected override string ItemKind { get { return "dropdown"; } }
		protected override IStateManager[] GetStateManagedObjects() {
			// Reading Items here forces creation and filling, so the list is part of the item's
			// saved state.
			return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(), new IStateManager[] { Items });
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERDropDownCommandBase src = source as RERDropDownCommandBase;
			if(src == null) return;
			DropDownMode = src.DropDownMode;
			// Reading src.Items also fills the source's defaults if it had none yet.
			Items.Assign(src.Items);
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			base.RenderContents(writer);
			// An empty list renders only the caption.
			if(Items.Count == 0) return;
			// In split mode the container gets data-split="true"; drop-down mode writes nothing
			// extra.
			if(!DropDownMode) writer.AddAttribute("data-split", "true");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			for(int i = 0; i < Items.Count; i++) {
				// The first item and each item with BeginGroup open a new ul, closing the previous
				// one. For example, A, B (BeginGroup), C render as one ul with A and a second with
				// B and C, both inside one div.
				if(i == 0 || Items[i].BeginGroup) {
					if(i > 0) writer.RenderEndTag();
					writer.RenderBeginTag(HtmlTextWriterTag.Ul);
				}
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				// Each entry renders through its own Render, so nested drop-downs, check boxes and
				// spin editors work as list entries.
				Items[i].Render(writer);
				writer.RenderEndTag();
			}
			// Closes the last open ul, then the div.
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}
	/// <summary>A drop-down entry with a pressed (checked) state.</summary>
	public abstract class RERDropDownToggleCommandBase : RERDropDownCommandBase {
		protected RERDropDownToggleCommandBase() : base() { }
		protected RERDropDownToggleCommandBase(RibbonItemSize size) : base(size) { }
		[DefaultValue(false), NotifyParentProperty(true)]
		public bool Checked {
			get { return GetBoolProperty("Checked", false); }
			set { SetBoolProperty("Checked", false, value); Changed(); }
		}
		protected override string ItemKind { get { return "toggle"; } }
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			RERDropDownToggleCommandBase src = source as RERDropDownToggleCommandBase;
			if(src != null) Checked = src.Checked;
		}
		protected override void RenderContents(HtmlTextWriter writer) {
			// Written as an empty span before the caption and list, so script can read the pressed
			// state from aria-pressed.
			writer.AddAttribute("aria-pressed", Checked ? "true" : "false");
			writer.RenderBeginTag(HtmlTextWriterTag.Span);
			writer.RenderEndTag();
			base.RenderContents(writer);
		}
	}
}
