/*
 * Maps two enums of string IDs to fixed English texts, with one dictionary and one lookup per
 * namespace. Each static class builds its read-only dictionary once, when the type is first used,
 * and GetString only reads it. An ID with no entry, including an integer cast to the enum type,
 * comes back as the enum's ToString() result, not as null or an exception. The first pair covers
 * page header and footer offsets. The second covers table style options, border line settings,
 * border toggle buttons and table gridlines, each given as a caption and a description.
 */
namespace DevExpress.Web.ASPxRichEdit.Localization {
	using System.Collections.Generic;
	/// <summary>
	/// Each member pairs with one entry in texts below; a member added here without an entry would
	/// show up as its own name.
	/// </summary>
	public enum ASPxRichEditStringId {
		MenuCmd_HeaderOffset, MenuCmd_HeaderOffsetDescription, MenuCmd_FooterOffset, MenuCmd_FooterOffsetDescription
	}
	public static class ASPxRichEditLocalizer {
		/// <summary>
		/// Collection initializers call Add, so a duplicate key here would throw while the class
		/// initializes.
		/// </summary>
		static readonly Dictionary<ASPxRichEditStringId, string> texts = new Dictionary<ASPxRichEditStringId, string> {
			{ ASPxRichEditStringId.MenuCmd_HeaderOffset, "Header Position from Top" },
			{ ASPxRichEditStringId.MenuCmd_HeaderOffsetDescription, "Distance between the top of the page and the header." },
			{ ASPxRichEditStringId.MenuCmd_FooterOffset, "Footer Position from Bottom" },
			{ ASPxRichEditStringId.MenuCmd_FooterOffsetDescription, "Distance between the bottom of the page and the footer." },
		};
		public static string GetString(ASPxRichEditStringId id) {
			string text;
			// TryGetValue avoids a KeyNotFoundException. For example, MenuCmd_FooterOffset yields
			// "Footer Position from Bottom", while (ASPxRichEditStringId)99 has no entry and
			// yields "99".
			return texts.TryGetValue(id, out text) ? text : id.ToString();
		}
	}
}
namespace DevExpress.XtraRichEdit.Localization {
	using System.Collections.Generic;
	public enum XtraRichEditStringId {
		BarHeaderTableStyle,
		CaptionCommandToggleFirstRow, DescriptionCommandToggleFirstRow, CaptionCommandToggleLastRow, DescriptionCommandToggleLastRow,
		CaptionCommandToggleBandRows, DescriptionCommandToggleBandRows, CaptionCommandToggleFirstColumn, DescriptionCommandToggleFirstColumn,
		CaptionCommandToggleLastColumn, DescriptionCommandToggleLastColumn, CaptionCommandToggleBandColumns, DescriptionCommandToggleBandColumns,
		CaptionCommandChangeCurrentBorderLineStyle, DescriptionCommandChangeCurrentBorderLineStyle,
		CaptionCommandChangeCurrentBorderLineThickness, DescriptionCommandChangeCurrentBorderLineThickness,
		CaptionCommandChangeCurrentBorderLineColor, DescriptionCommandChangeCurrentBorderLineColor, MenuCmd_BorderAutomaticColor,
		MenuCmd_Borders, MenuCmd_BordersDescription,
		MenuCmd_BottomBorderButton, MenuCmd_BottomBorderButtonDescription, MenuCmd_TopBorderButton, MenuCmd_TopBorderButtonDescription,
		MenuCmd_LeftBorderButton, MenuCmd_LeftBorderButtonDescription, MenuCmd_RightBorderButton, MenuCmd_RightBorderButtonDescription,
		MenuCmd_NoBorderButton, MenuCmd_NoBorderButtonDescription, MenuCmd_AllBordersButton, MenuCmd_AllBordersButtonDescription,
		MenuCmd_OutsideBorderButton, MenuCmd_OutsideBorderButtonDescription, MenuCmd_InsideBorderButton, MenuCmd_InsideBorderButtonDescription,
		MenuCmd_InsideHorizontalBorderButton, MenuCmd_InsideHorizontalBorderButtonDescription,
		MenuCmd_InsideVerticalBorderButton, MenuCmd_InsideVerticalBorderButtonDescription,
		MenuCmd_ShowTableGridLines, MenuCmd_ShowTableGridLinesDescription
	}
	public static class XtraRichEditLocalizer {
		/// <summary>
		/// Holds one entry for each of the 44 members of XtraRichEditStringId, so the fallback in
		/// GetString applies only to values outside the enum.
		/// </summary>
		static readonly Dictionary<XtraRichEditStringId, string> texts = new Dictionary<XtraRichEditStringId, string> {
			{ XtraRichEditStringId.BarHeaderTableStyle, "Table Styles" },
			{ XtraRichEditStringId.CaptionCommandToggleFirstRow, "Header Row" },
			{ XtraRichEditStringId.DescriptionCommandToggleFirstRow, "Give the first row of the table its own formatting." },
			{ XtraRichEditStringId.CaptionCommandToggleLastRow, "Total Row" },
			{ XtraRichEditStringId.DescriptionCommandToggleLastRow, "Give the last row of the table its own formatting." },
			{ XtraRichEditStringId.CaptionCommandToggleBandRows, "Banded Rows" },
			{ XtraRichEditStringId.DescriptionCommandToggleBandRows, "Shade every other row to make the table easier to read." },
			{ XtraRichEditStringId.CaptionCommandToggleFirstColumn, "First Column" },
			{ XtraRichEditStringId.DescriptionCommandToggleFirstColumn, "Give the first column of the table its own formatting." },
			{ XtraRichEditStringId.CaptionCommandToggleLastColumn, "Last Column" },
			{ XtraRichEditStringId.DescriptionCommandToggleLastColumn, "Give the last column of the table its own formatting." },
			{ XtraRichEditStringId.CaptionCommandToggleBandColumns, "Banded Columns" },
			{ XtraRichEditStringId.DescriptionCommandToggleBandColumns, "Shade every other column to make the table easier to read." },
			{ XtraRichEditStringId.CaptionCommandChangeCurrentBorderLineStyle, "Line Style" },
			{ XtraRichEditStringId.DescriptionCommandChangeCurrentBorderLineStyle, "Choose the style of the line drawn for borders." },
			{ XtraRichEditStringId.CaptionCommandChangeCurrentBorderLineThickness, "Line Weight" },
			{ XtraRichEditStringId.DescriptionCommandChangeCurrentBorderLineThickness, "Choose the width of the line drawn for borders." },
			{ XtraRichEditStringId.CaptionCommandChangeCurrentBorderLineColor, "Pen Color" },
			{ XtraRichEditStringId.DescriptionCommandChangeCurrentBorderLineColor, "Choose the color of the line drawn for borders." },
			{ XtraRichEditStringId.MenuCmd_BorderAutomaticColor, "Automatic" },
			{ XtraRichEditStringId.MenuCmd_Borders, "Borders" },
			{ XtraRichEditStringId.MenuCmd_BordersDescription, "Set the borders of the selected cells." },
			{ XtraRichEditStringId.MenuCmd_BottomBorderButton, "Bottom Border" },
			{ XtraRichEditStringId.MenuCmd_BottomBorderButtonDescription, "Turn the bottom border of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_TopBorderButton, "Top Border" },
			{ XtraRichEditStringId.MenuCmd_TopBorderButtonDescription, "Turn the top border of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_LeftBorderButton, "Left Border" },
			{ XtraRichEditStringId.MenuCmd_LeftBorderButtonDescription, "Turn the left border of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_RightBorderButton, "Right Border" },
			{ XtraRichEditStringId.MenuCmd_RightBorderButtonDescription, "Turn the right border of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_NoBorderButton, "No Border" },
			{ XtraRichEditStringId.MenuCmd_NoBorderButtonDescription, "Remove all borders of the selected cells." },
			{ XtraRichEditStringId.MenuCmd_AllBordersButton, "All Borders" },
			{ XtraRichEditStringId.MenuCmd_AllBordersButtonDescription, "Turn all borders of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_OutsideBorderButton, "Outside Borders" },
			{ XtraRichEditStringId.MenuCmd_OutsideBorderButtonDescription, "Turn the outer borders of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_InsideBorderButton, "Inside Borders" },
			{ XtraRichEditStringId.MenuCmd_InsideBorderButtonDescription, "Turn the inner borders of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_InsideHorizontalBorderButton, "Inside Horizontal Border" },
			{ XtraRichEditStringId.MenuCmd_InsideHorizontalBorderButtonDescription, "Turn the inner horizontal borders of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_InsideVerticalBorderButton, "Inside Vertical Border" },
			{ XtraRichEditStringId.MenuCmd_InsideVerticalBorderButtonDescription, "Turn the inner vertical borders of the selected cells on or off." },
			{ XtraRichEditStringId.MenuCmd_ShowTableGridLines, "View Gridlines" },
			{ XtraRichEditStringId.MenuCmd_ShowTableGridLinesDescription, "Show or hide the grid lines of tables that have no borders." },
		};
		public static string GetString(XtraRichEditStringId id) {
			string text;
			// Same lookup as the header/footer localizer: MenuCmd_Borders gives "Borders", and a
			// cast integer with no entry gives its digits.
			return texts.TryGetValue(id, out text) ? text : id.ToString();
		}
	}
}
