/*
 * Defines the ribbon and toolbar command items for table design, table borders and header/footer
 * offsets in the ASPxRichEdit control. Each class only overrides base-class properties to bind one
 * RichEditClientCommand to its localized caption, tooltip, access key and image. The two offset
 * items set their numeric range in the constructor. The two combo-box items build their value
 * lists on demand. RERChangeTableBordersCommand assembles the border toggles, in a fixed order,
 * into one drop-down.
 */
namespace DevExpress.Web.ASPxRichEdit {
	using System;
	using System.Drawing;
	using System.Web.UI.WebControls;
	using DevExpress.Office.Model;
	using DevExpress.Web.ASPxRichEdit.Internal;
	using DevExpress.Web.ASPxRichEdit.Localization;
	using DevExpress.XtraRichEdit.Localization;
	#region RERHeaderOffsetCommand
	/// <summary>
	/// Spin-edit item that sends ChangeHeaderOffset; its limits are set in the constructor rather
	/// than through an overridden property.
	/// </summary>
	public class RERHeaderOffsetCommand : RERSpinEditCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ChangeHeaderOffset; } }
		/// <summary>
		/// The caption and tooltip come from ASPxRichEditLocalizer, while most items below use
		/// XtraRichEditLocalizer, so translations for these two strings live in a different
		/// resource set.
		/// </summary>
		protected override string DefaultText { get { return ASPxRichEditLocalizer.GetString(ASPxRichEditStringId.MenuCmd_HeaderOffset); } }
		protected override string DefaultToolTip { get { return ASPxRichEditLocalizer.GetString(ASPxRichEditStringId.MenuCmd_HeaderOffsetDescription); } }
		protected override string DefaultAccessKey { get { return "HO"; } }
		/// <summary>
		/// Each new instance gets the same limits. A user stepping up from 0.5 reaches 0.6, values
		/// are shown with two decimals, and the range is 0 to 20 inclusive.
		/// </summary>
		public RERHeaderOffsetCommand() {
			this.PropertiesSpinEdit.DecimalPlaces = 2;
			// The increment is a decimal literal (M suffix) so that repeated steps land exactly on
			// tenths and do not drift as a binary floating-point value would.
			this.PropertiesSpinEdit.Increment = 0.1M;
			this.PropertiesSpinEdit.MinValue = 0M;
			this.PropertiesSpinEdit.MaxValue = 20M;
		}
	}
	#endregion
	#region RERFooterOffsetCommand
	/// <summary>
	/// Footer counterpart of RERHeaderOffsetCommand. It sends ChangeFooterOffset with identical
	/// spin settings, so a change to one range is usually wanted in both.
	/// </summary>
	public class RERFooterOffsetCommand : RERSpinEditCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ChangeFooterOffset; } }
		protected override string DefaultText { get { return ASPxRichEditLocalizer.GetString(ASPxRichEditStringId.MenuCmd_FooterOffset); } }
		protected override string DefaultToolTip { get { return ASPxRichEditLocalizer.GetString(ASPxRichEditStringId.MenuCmd_FooterOffsetDescription); } }
		protected override string DefaultAccessKey { get { return "FO"; } }
		/// <summary>
		/// Same limits as the header item: two decimals, steps of 0.1, from 0 to 20.
		/// </summary>
		public RERFooterOffsetCommand() {
			this.PropertiesSpinEdit.DecimalPlaces = 2;
			this.PropertiesSpinEdit.Increment = 0.1M;
			this.PropertiesSpinEdit.MinValue = 0M;
			this.PropertiesSpinEdit.MaxValue = 20M;
		}
	}
	#endregion
	#region RERToggleFirstRowCommand
	/// <summary>
	/// Check box that sends ToggleFirstRow. The check state, rendering and postback wiring come
	/// entirely from RERCheckBoxCommandBase.
	/// </summary>
	public class RERToggleFirstRowCommand : RERCheckBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleFirstRow; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandToggleFirstRow); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandToggleFirstRow); } }
		/// <summary>
		/// The access key is a single letter here, while the spin-edit and border items use two
		/// letters.
		/// </summary>
		protected override string DefaultAccessKey { get { return "A"; } }
	}
	#endregion
	#region RERToggleLastRowCommand
	/// <summary>
	/// Check box that sends ToggleLastRow, with the XtraRichEdit caption and description for that
	/// command.
	/// </summary>
	public class RERToggleLastRowCommand : RERCheckBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleLastRow; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandToggleLastRow); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandToggleLastRow); } }
		protected override string DefaultAccessKey { get { return "T"; } }
	}
	#endregion
	#region RERToggleBandedRowsCommand
	/// <summary>
	/// Check box that sends ToggleBandedRows.
	/// </summary>
	public class RERToggleBandedRowsCommand : RERCheckBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleBandedRows; } }
		/// <summary>
		/// The string ids say "BandRows" while the client command says "BandedRows"; both names are
		/// used as they stand.
		/// </summary>
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandToggleBandRows); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandToggleBandRows); } }
		protected override string DefaultAccessKey { get { return "R"; } }
	}
	#endregion
	#region RERToggleFirstColumnCommand
	/// <summary>
	/// Check box that sends ToggleFirstColumn.
	/// </summary>
	public class RERToggleFirstColumnCommand : RERCheckBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleFirstColumn; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandToggleFirstColumn); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandToggleFirstColumn); } }
		protected override string DefaultAccessKey { get { return "M"; } }
	}
	#endregion
	#region RERToggleLastColumnCommand
	/// <summary>
	/// Check box that sends ToggleLastColumn.
	/// </summary>
	public class RERToggleLastColumnCommand : RERCheckBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleLastColumn; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandToggleLastColumn); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandToggleLastColumn); } }
		protected override string DefaultAccessKey { get { return "N"; } }
	}
	#endregion
	#region RERToggleBandedColumnCommand
	/// <summary>
	/// Check box that sends ToggleBandedColumn, with captions under the "BandColumns" string ids.
	/// </summary>
	public class RERToggleBandedColumnCommand : RERCheckBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleBandedColumn; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandToggleBandColumns); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandToggleBandColumns); } }
		protected override string DefaultAccessKey { get { return "U"; } }
	}
	#endregion
	#region RERChangeTableStyleCommand
	/// <summary>
	/// Gallery item that sends ApplyTableStyle. It overrides no tooltip, so whatever
	/// RERGalleryBarCommandBase supplies by default is used.
	/// </summary>
	public class RERChangeTableStyleCommand : RERGalleryBarCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ApplyTableStyle; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.BarHeaderTableStyle); } }
		/// <summary>
		/// The item height is the table-specific preset from RichEditPresetStylesHelper, while the
		/// width is the general preset style width, so table previews share their width with other
		/// style galleries.
		/// </summary>
		protected override Unit DefaultImageHeight { get { return RichEditPresetStylesHelper.PresetTableStyleItemHeight; } }
		protected override Unit DefaultImageWidth { get { return RichEditPresetStylesHelper.PresetStyleItemWidth; } }
		protected override string DefaultAccessKey { get { return "S"; } }
	}
	#endregion
	#region RERChangeCurrentBorderRepositoryItemLineStyleCommand
	/// <summary>
	/// Combo box that sends ChangeTableBorderStyleRepositoryItem, offering the border line styles
	/// listed in GetItems.
	/// </summary>
	public class RERChangeCurrentBorderRepositoryItemLineStyleCommand : RERComboBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ChangeTableBorderStyleRepositoryItem; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandChangeCurrentBorderLineStyle); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandChangeCurrentBorderLineStyle); } }
		/// <summary>
		/// The combo box is fixed at 100 wide, the same as the thickness combo box.
		/// </summary>
		protected override int DefaultWidth { get { return 100; } }
		protected override string DefaultAccessKey { get { return "L"; } }
		/// <summary>
		/// Returns null once Items already holds entries, and a newly built list otherwise. Each
		/// read while Items is empty allocates a new collection.
		/// </summary>
		protected override ListEditItemCollection DefaultItems {
			get {
				// Both conditions are needed: a null Items and an empty Items each fall through to
				// GetItems.
				if ((Items != null) && (Items.Count != 0))
					return null;
				return GetItems();
			}
		}
		/// <summary>
		/// Builds the style list in display order. Each entry's value is the BorderLineStyle member
		/// cast to int, so the value sent back is the enum's numeric value and not its position in
		/// the list.
		/// </summary>
		protected ListEditItemCollection GetItems() {
			ListEditItemCollection collection = new ListEditItemCollection();
			// Captions are fixed English strings equal to the enum member names; they are not
			// passed through a localizer.
			collection.Add("None", (int)BorderLineStyle.None);
			collection.Add("Single", (int)BorderLineStyle.Single);
			collection.Add("Dotted", (int)BorderLineStyle.Dotted);
			collection.Add("DashSmallGap", (int)BorderLineStyle.DashSmallGap);
			collection.Add("Dashed", (int)BorderLineStyle.Dashed);
			collection.Add("DotDash", (int)BorderLineStyle.DotDash);
			collection.Add("DotDotDash", (int)BorderLineStyle.DotDotDash);
			collection.Add("Double", (int)BorderLineStyle.Double);
			// Wave is the last of nine entries; a style missing from this list cannot be chosen
			// from this combo box.
			collection.Add("Wave", (int)BorderLineStyle.Wave);
			return collection;
		}
	}
	#endregion
	#region RERChangeCurrentBorderRepositoryItemLineThicknessCommand
	/// <summary>
	/// Combo box that sends ChangeTableBorderWidthRepositoryItem, offering six line thicknesses.
	/// </summary>
	public class RERChangeCurrentBorderRepositoryItemLineThicknessCommand : RERComboBoxCommandBase {
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ChangeTableBorderWidthRepositoryItem; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandChangeCurrentBorderLineThickness); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandChangeCurrentBorderLineThickness); } }
		protected override string DefaultAccessKey { get { return "W"; } }
		protected override int DefaultWidth { get { return 100; } }
		/// <summary>
		/// Same lazy rule as the line-style combo box: null when Items is already filled, otherwise
		/// a fresh list from GetItems.
		/// </summary>
		protected override ListEditItemCollection DefaultItems {
			get {
				if ((Items != null) && (Items.Count != 0))
					return null;
				return GetItems();
			}
		}
		/// <summary>
		/// Each value is the point size in the caption times 20. For example, "0.75 pt" gives 0.75
		/// × 20 = 15, and "1.5 pt" gives 30.
		/// </summary>
		protected ListEditItemCollection GetItems() {
			ListEditItemCollection collection = new ListEditItemCollection();
			// The smallest choice, 0.25 pt, maps to 5; the list holds no value for zero thickness.
			collection.Add("0.25 pt", 5);
			collection.Add("0.5 pt", 10);
			collection.Add("0.75 pt", 15);
			collection.Add("1 pt", 20);
			collection.Add("1.5 pt", 30);
			collection.Add("2 pt", 40);
			// Six entries, from 5 to 40. Adding a thickness means keeping the same ×20 relation
			// between caption and value.
			return collection;
		}
	}
	#endregion
	#region RERChangeCurrentBorderRepositoryItemColorCommand
	/// <summary>
	/// Color picker that sends ChangeTableBorderColorRepositoryItem, with an automatic-color entry
	/// whose caption, color and value are overridden below.
	/// </summary>
	public class RERChangeCurrentBorderRepositoryItemColorCommand : RERColorCommandBase {
		public RERChangeCurrentBorderRepositoryItemColorCommand() : base() { }
		/// <summary>
		/// Passes the ribbon item size through to RERColorCommandBase; the parameterless
		/// constructor leaves the size to the base.
		/// </summary>
		public RERChangeCurrentBorderRepositoryItemColorCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ChangeTableBorderColorRepositoryItem; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.CaptionCommandChangeCurrentBorderLineColor); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.DescriptionCommandChangeCurrentBorderLineColor); } }
		/// <summary>
		/// Reuses the pen-color image rather than an image specific to borders.
		/// </summary>
		protected override string ImageName { get { return "PenColor"; } }
		protected override string DefaultAutomaticColorItemCaption { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_BorderAutomaticColor); } }
		/// <summary>
		/// Black is the color given for the automatic entry.
		/// </summary>
		protected override Color DefaultAutomaticColor { get { return Color.Black; } }
		/// <summary>
		/// The automatic entry's value is the OLE form of Color.Empty, converted to a string. It is
		/// therefore not derived from the black color above, so the value sent for "automatic"
		/// differs from the OLE value of black.
		/// </summary>
		protected override string DefaultAutomaticColorItemValue { get { return ColorTranslator.ToOle(Color.Empty).ToString(); } }
		protected override string DefaultAccessKey { get { return "C"; } }
	}
	#endregion
	#region RERChangeTableBordersCommand
	/// <summary>
	/// Drop-down that gathers the cell-border toggles. It binds RichEditClientCommand.None, so the
	/// parent button sends no command of its own and only its entries do.
	/// </summary>
	public class RERChangeTableBordersCommand : RERDropDownCommandBase {
		public RERChangeTableBordersCommand() : base() { }
		public RERChangeTableBordersCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.None; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_Borders); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_BordersDescription); } }
		protected override string DefaultAccessKey { get { return "B"; } }
		/// <summary>
		/// Shares the BordersOutside image with RERToggleTableCellsOutsideBorderCommand.
		/// </summary>
		protected override string ImageName { get { return "BordersOutside"; } }
		protected override bool DefaultDropDownMode { get { return false; } }
		/// <summary>
		/// Adds the eleven entries in menu order. The single-side toggles come first, then the
		/// group that RERBorderLineStyleNoneCommand opens through BeginGroup, then the grid-lines
		/// toggle, which closes that group.
		/// </summary>
		protected override void FillItems() {
			Items.Add(new RERToggleTableCellsBottomBorderCommand());
			Items.Add(new RERToggleTableCellsTopBorderCommand());
			Items.Add(new RERToggleTableCellsLeftBorderCommand());
			Items.Add(new RERToggleTableCellsRightBorderCommand());
			// The no-border entry derives from RERDropDownCommandBase instead of the toggle base,
			// so it acts as a plain action with no on/off state.
			Items.Add(new RERBorderLineStyleNoneCommand());
			Items.Add(new RERToggleTableCellsAllBordersCommand());
			Items.Add(new RERToggleTableCellsOutsideBorderCommand());
			Items.Add(new RERToggleTableCellsInsideBorderCommand());
			Items.Add(new RERToggleTableCellsInsideHorizontalBorderCommand());
			Items.Add(new RERToggleTableCellsInsideVerticalBorderCommand());
			// The grid-lines toggle is the only entry that changes how the table is displayed
			// rather than its cell borders.
			Items.Add(new RERDropDownToggleShowTableGridLinesCommand());
		}
	}
	#endregion
	#region RERToggleTableCellsBottomBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellsBottomBorder. Inside the borders drop-down it is
	/// created with the parameterless constructor.
	/// </summary>
	public class RERToggleTableCellsBottomBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsBottomBorderCommand() : base() { }
		public RERToggleTableCellsBottomBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellsBottomBorder; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_BottomBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_BottomBorderButtonDescription); } }
		/// <summary>
		/// The two-letter access keys in this drop-down ("BB", "TB", "LB", "RB", and so on) are
		/// chosen to differ from one another within the menu.
		/// </summary>
		protected override string DefaultAccessKey { get { return "BB"; } }
		protected override string ImageName { get { return "BorderBottom"; } }
	}
	#endregion
	#region RERToggleTableCellsTopBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellsTopBorder, second in the borders drop-down.
	/// </summary>
	public class RERToggleTableCellsTopBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsTopBorderCommand() : base() { }
		public RERToggleTableCellsTopBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellsTopBorder; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_TopBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_TopBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "TB"; } }
		protected override string ImageName { get { return "BorderTop"; } }
	}
	#endregion
	#region RERToggleTableCellsLeftBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellsLeftBorder.
	/// </summary>
	public class RERToggleTableCellsLeftBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsLeftBorderCommand() : base() { }
		public RERToggleTableCellsLeftBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellsLeftBorder; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_LeftBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_LeftBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "LB"; } }
		protected override string ImageName { get { return "BorderLeft"; } }
	}
	#endregion
	#region RERToggleTableCellsRightBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellsRightBorder, the last entry before the separator.
	/// </summary>
	public class RERToggleTableCellsRightBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsRightBorderCommand() : base() { }
		public RERToggleTableCellsRightBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellsRightBorder; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_RightBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_RightBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "RB"; } }
		protected override string ImageName { get { return "BorderRight"; } }
	}
	#endregion
	#region RERBorderLineStyleNoneCommand
	/// <summary>
	/// Action entry that sends ToggleTableCellNoBorder and starts a new group in the drop-down.
	/// </summary>
	public class RERBorderLineStyleNoneCommand : RERDropDownCommandBase {
		/// <summary>
		/// Both constructors set BeginGroup, so the separator appears whichever size the item is
		/// created with. Removing either assignment would drop the separator for that construction
		/// path.
		/// </summary>
		public RERBorderLineStyleNoneCommand() : base() { BeginGroup = true; }
		public RERBorderLineStyleNoneCommand(RibbonItemSize size) : base(size) { BeginGroup = true; }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellNoBorder; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_NoBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_NoBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "N"; } }
		protected override string ImageName { get { return "BorderNone"; } }
	}
	#endregion
	#region RERToggleTableCellsAllBordersCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellAllBorders.
	/// </summary>
	public class RERToggleTableCellsAllBordersCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsAllBordersCommand() : base() { }
		public RERToggleTableCellsAllBordersCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellAllBorders; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_AllBordersButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_AllBordersButtonDescription); } }
		protected override string DefaultAccessKey { get { return "A"; } }
		protected override string ImageName { get { return "BordersAll"; } }
	}
	#endregion
	#region RERToggleTableCellsOutsideBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellOutsideBorders, whose image is also the drop-down's
	/// own image.
	/// </summary>
	public class RERToggleTableCellsOutsideBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsOutsideBorderCommand() : base() { }
		public RERToggleTableCellsOutsideBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellOutsideBorders; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_OutsideBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_OutsideBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "OB"; } }
		protected override string ImageName { get { return "BordersOutside"; } }
	}
	#endregion
	#region RERToggleTableCellsInsideBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellInsideBorders, covering both inside directions; the
	/// next two entries split them.
	/// </summary>
	public class RERToggleTableCellsInsideBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsInsideBorderCommand() : base() { }
		public RERToggleTableCellsInsideBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellInsideBorders; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_InsideBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_InsideBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "IB"; } }
		protected override string ImageName { get { return "BordersInside"; } }
	}
	#endregion
	#region RERToggleTableCellsInsideHorizontalBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellInsideHorizontalBorders.
	/// </summary>
	public class RERToggleTableCellsInsideHorizontalBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsInsideHorizontalBorderCommand() : base() { }
		public RERToggleTableCellsInsideHorizontalBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellInsideHorizontalBorders; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_InsideHorizontalBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_InsideHorizontalBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "IH"; } }
		protected override string ImageName { get { return "BorderInsideHorizontal"; } }
	}
	#endregion
	#region RERToggleTableCellsInsideVerticalBorderCommand
	/// <summary>
	/// Toggle entry that sends ToggleTableCellInsideVerticalBorders.
	/// </summary>
	public class RERToggleTableCellsInsideVerticalBorderCommand : RERDropDownToggleCommandBase {
		public RERToggleTableCellsInsideVerticalBorderCommand() : base() { }
		public RERToggleTableCellsInsideVerticalBorderCommand(RibbonItemSize size) : base(size) { }
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleTableCellInsideVerticalBorders; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_InsideVerticalBorderButton); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_InsideVerticalBorderButtonDescription); } }
		protected override string DefaultAccessKey { get { return "IV"; } }
		protected override string ImageName { get { return "BorderInsideVertical"; } }
	}
	#endregion
	#region RERDropDownToggleShowTableGridLinesCommand
	/// <summary>
	/// Last entry of the borders drop-down; it stays in the group that RERBorderLineStyleNoneCommand
	/// starts, so it does not set BeginGroup.
	/// </summary>
	public class RERDropDownToggleShowTableGridLinesCommand : RERDropDownToggleCommandBase {
		/// <summary>
		/// The parameterless constructor is the one FillItems uses; the sized overload serves
		/// standalone ribbon placement.
		/// </summary>
		public RERDropDownToggleShowTableGridLinesCommand() : base() { }
		public RERDropDownToggleShowTableGridLinesCommand(RibbonItemSize size) : base(size) { }
		/// <summary>
		/// Sends ToggleShowTableGridLines. This toggles the display of grid lines in the view, not
		/// a border stored in the cells.
		/// </summary>
		protected override RichEditClientCommand Command { get { return RichEditClientCommand.ToggleShowTableGridLines; } }
		protected override string DefaultText { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_ShowTableGridLines); } }
		protected override string DefaultToolTip { get { return XtraRichEditLocalizer.GetString(XtraRichEditStringId.MenuCmd_ShowTableGridLinesDescription); } }
		protected override string DefaultAccessKey { get { return "G"; } }
		/// <summary>
		/// The image name is "ViewTableGridlines", with a lowercase "l", unlike the "GridLines"
		/// spelling in the command and string ids.
		/// </summary>
		protected override string ImageName { get { return "ViewTableGridlines"; } }
	}
	#endregion
}
