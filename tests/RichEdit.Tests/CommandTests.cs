/*
 * Checks the ribbon command classes. One theory runs a table of every command and compares its
 * client command, text, tooltip and access key, plus the data-command and data-keytip attributes
 * in the HTML from GetHtml. Other tests cover overriding text, the spin-edit range and rounding
 * shared by the header and footer offsets, and combo boxes that fill their items only while empty.
 * They also cover the table style gallery, the pen colour picker, and the borders drop-down with
 * its two item groups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Office.Model;
using DevExpress.Web;
using DevExpress.Web.ASPxRichEdit;
using DevExpress.Web.ASPxRichEdit.Internal;
using Xunit;

public class CommandTests {
	/// <summary>
	/// One row per command: instance, expected client command, text, tooltip, access key. Table
	/// Styles expects the same string as text and tooltip, and Borders expects
	/// RichEditClientCommand.None. Access keys repeat (A, N), so they need not be unique across
	/// commands.
	/// </summary>
	public static IEnumerable<object[]> Commands() {
		yield return new object[] { new RERHeaderOffsetCommand(), RichEditClientCommand.ChangeHeaderOffset, "Header Position from Top", "Distance between the top of the page and the header.", "HO" };
		yield return new object[] { new RERFooterOffsetCommand(), RichEditClientCommand.ChangeFooterOffset, "Footer Position from Bottom", "Distance between the bottom of the page and the footer.", "FO" };
		yield return new object[] { new RERToggleFirstRowCommand(), RichEditClientCommand.ToggleFirstRow, "Header Row", "Give the first row of the table its own formatting.", "A" };
		yield return new object[] { new RERToggleLastRowCommand(), RichEditClientCommand.ToggleLastRow, "Total Row", "Give the last row of the table its own formatting.", "T" };
		yield return new object[] { new RERToggleBandedRowsCommand(), RichEditClientCommand.ToggleBandedRows, "Banded Rows", "Shade every other row to make the table easier to read.", "R" };
		yield return new object[] { new RERToggleFirstColumnCommand(), RichEditClientCommand.ToggleFirstColumn, "First Column", "Give the first column of the table its own formatting.", "M" };
		yield return new object[] { new RERToggleLastColumnCommand(), RichEditClientCommand.ToggleLastColumn, "Last Column", "Give the last column of the table its own formatting.", "N" };
		yield return new object[] { new RERToggleBandedColumnCommand(), RichEditClientCommand.ToggleBandedColumn, "Banded Columns", "Shade every other column to make the table easier to read.", "U" };
		yield return new object[] { new RERChangeTableStyleCommand(), RichEditClientCommand.ApplyTableStyle, "Table Styles", "Table Styles", "S" };
		yield return new object[] { new RERChangeCurrentBorderRepositoryItemLineStyleCommand(), RichEditClientCommand.ChangeTableBorderStyleRepositoryItem, "Line Style", "Choose the style of the line drawn for borders.", "L" };
		yield return new object[] { new RERChangeCurrentBorderRepositoryItemLineThicknessCommand(), RichEditClientCommand.ChangeTableBorderWidthRepositoryItem, "Line Weight", "Choose the width of the line drawn for borders.", "W" };
		yield return new object[] { new RERChangeCurrentBorderRepositoryItemColorCommand(), RichEditClientCommand.ChangeTableBorderColorRepositoryItem, "Pen Color", "Choose the color of the line drawn for borders.", "C" };
		yield return new object[] { new RERChangeTableBordersCommand(), RichEditClientCommand.None, "Borders", "Set the borders of the selected cells.", "B" };
		yield return new object[] { new RERToggleTableCellsBottomBorderCommand(), RichEditClientCommand.ToggleTableCellsBottomBorder, "Bottom Border", "Turn the bottom border of the selected cells on or off.", "BB" };
		yield return new object[] { new RERToggleTableCellsTopBorderCommand(), RichEditClientCommand.ToggleTableCellsTopBorder, "Top Border", "Turn the top border of the selected cells on or off.", "TB" };
		yield return new object[] { new RERToggleTableCellsLeftBorderCommand(), RichEditClientCommand.ToggleTableCellsLeftBorder, "Left Border", "Turn the left border of the selected cells on or off.", "LB" };
		yield return new object[] { new RERToggleTableCellsRightBorderCommand(), RichEditClientCommand.ToggleTableCellsRightBorder, "Right Border", "Turn the right border of the selected cells on or off.", "RB" };
		yield return new object[] { new RERBorderLineStyleNoneCommand(), RichEditClientCommand.ToggleTableCellNoBorder, "No Border", "Remove all borders of the selected cells.", "N" };
		yield return new object[] { new RERToggleTableCellsAllBordersCommand(), RichEditClientCommand.ToggleTableCellAllBorders, "All Borders", "Turn all borders of the selected cells on or off.", "A" };
		yield return new object[] { new RERToggleTableCellsOutsideBorderCommand(), RichEditClientCommand.ToggleTableCellOutsideBorders, "Outside Borders", "Turn the outer borders of the selected cells on or off.", "OB" };
		yield return new object[] { new RERToggleTableCellsInsideBorderCommand(), RichEditClientCommand.ToggleTableCellInsideBorders, "Inside Borders", "Turn the inner borders of the selected cells on or off.", "IB" };
		yield return new object[] { new RERToggleTableCellsInsideHorizontalBorderCommand(), RichEditClientCommand.ToggleTableCellInsideHorizontalBorders, "Inside Horizontal Border", "Turn the inner horizontal borders of the selected cells on or off.", "IH" };
		yield return new object[] { new RERToggleTableCellsInsideVerticalBorderCommand(), RichEditClientCommand.ToggleTableCellInsideVerticalBorders, "Inside Vertical Border", "Turn the inner vertical borders of the selected cells on or off.", "IV" };
		yield return new object[] { new RERDropDownToggleShowTableGridLinesCommand(), RichEditClientCommand.ToggleShowTableGridLines, "View Gridlines", "Show or hide the grid lines of tables that have no borders.", "G" };
	}

	[Theory, MemberData(nameof(Commands))]
	public void CommandCarriesClientCommandTextsAndAccessKey(RERCommandBase command, RichEditClientCommand client, string text, string toolTip, string key) {
		Assert.Equal(client, command.ClientCommand);
		Assert.Equal(text, command.Text);
		Assert.Equal(toolTip, command.ToolTip);
		Assert.Equal(key, command.AccessKey);
		string html = command.GetHtml();
		// The enum's string form is its member name, so the attribute holds, for example,
		// data-command="ChangeHeaderOffset".
		Assert.Contains("data-command=\"" + client + "\"", html);
		Assert.Contains("data-keytip=\"" + key + "\"", html);
	}

	[Fact]
	public void PageTextOverridesTheLocalizedTextUntilCleared() {
		// A non-empty Text replaces the built-in text. Setting it back to an empty string brings
		// "Header Row" back.
		var c = new RERToggleFirstRowCommand { Text = "Kopfzeile", AccessKey = "K" };
		Assert.Equal("Kopfzeile", c.Text);
		Assert.Equal("K", c.AccessKey);
		c.Text = "";
		Assert.Equal("Header Row", c.Text);
	}

	[Fact]
	public void HeaderAndFooterOffsetsAreAlike() {
		foreach(var p in new[] { new RERHeaderOffsetCommand().PropertiesSpinEdit, new RERFooterOffsetCommand().PropertiesSpinEdit }) {
			// Both spin edits use range 0 to 20, step 0.1 and two decimals. The values are boxed
			// into one array so a single assert compares all four.
			Assert.Equal(new object[] { 0M, 20M, 0.1M, 2 }, new object[] { p.MinValue, p.MaxValue, p.Increment, p.DecimalPlaces });
			// GetValidValue clamps to the range and rounds to two decimals: 25 becomes 20, -1
			// becomes 0, and 0.255 becomes 0.26.
			Assert.Equal(20M, p.GetValidValue(25M));
			Assert.Equal(0M, p.GetValidValue(-1M));
			Assert.Equal(0.26M, p.GetValidValue(0.255M));
		}
		// The same limits must also appear as attributes in the rendered markup.
		Assert.Contains("min=\"0\" max=\"20\" step=\"0.1\" data-decimals=\"2\"", new RERFooterOffsetCommand().GetHtml());
	}

	/// <summary>
	/// Removing CR, LF and tab lets a regex match markup that GetHtml spreads over several lines.
	/// </summary>
	static string Flat(RERCommandBase c) { return Regex.Replace(c.GetHtml(), "[\r\n\t]", ""); }
	static string[] Texts(ListEditItemCollection items) { return items.Cast<ListEditItem>().Select(i => i.Text).ToArray(); }
	static object[] Values(ListEditItemCollection items) { return items.Cast<ListEditItem>().Select(i => i.Value).ToArray(); }

	[Fact]
	public void CombosFillTheirItemsOnlyWhileEmpty() {
		var style = new RERChangeCurrentBorderRepositoryItemLineStyleCommand();
		Assert.Empty(style.Items);
		// Items stays empty until the first render. Rendering fills it with the BorderLineStyle
		// names and values 0 to 8, so Double carries value 7.
		Assert.Contains("<option value=\"7\">Double</option>", Flat(style));
		Assert.Equal(Enum.GetNames(typeof(BorderLineStyle)), Texts(style.Items));
		Assert.Equal(Enumerable.Range(0, 9).Cast<object>().ToArray(), Values(style.Items));
		// Rendering again must not add the items twice: the count stays at 9.
		style.GetHtml();
		Assert.Equal(9, style.Items.Count);

		var thickness = new RERChangeCurrentBorderRepositoryItemLineThicknessCommand();
		thickness.GetHtml();
		// Each value is 20 times the point size, for example 1.5 pt → 30 and 2 pt → 40.
		Assert.Equal(new[] { "0.25 pt", "0.5 pt", "0.75 pt", "1 pt", "1.5 pt", "2 pt" }, Texts(thickness.Items));
		Assert.Equal(new object[] { 5, 10, 15, 20, 30, 40 }, Values(thickness.Items));

		var own = new RERChangeCurrentBorderRepositoryItemLineThicknessCommand();
		// An item added before rendering stops the default fill, so only "3 pt" remains. The combo
		// is drawn 100px wide.
		own.Items.Add("3 pt", 60);
		Assert.Contains("style=\"width:100px;\"", own.GetHtml());
		Assert.Equal(new[] { "3 pt" }, Texts(own.Items));
	}

	[Fact]
	public void GalleryAndColorPickerFillTheirItems() {
		var gallery = new RERChangeTableStyleCommand();
		string html = gallery.GetHtml();
		// The gallery's item texts must equal the preset table style names, and each item preview
		// is 72 by 52 pixels.
		Assert.Equal(RichEditPresetStylesHelper.GetPresetStyleNames(RichEditClientCommand.ApplyTableStyle), Texts(gallery.Items));
		Assert.Contains("width:72px;height:52px;", html);
		// RibbonItemSize.Large renders as data-size="large", next to the key tip and the PenColor
		// image.
		var color = new RERChangeCurrentBorderRepositoryItemColorCommand(RibbonItemSize.Large);
		Assert.Equal("Automatic", color.AutomaticColorItemCaption);
		Assert.Equal(Color.Black, color.AutomaticColor);
		// The automatic item's value is the string "0", not a number.
		Assert.Equal("0", color.AutomaticColorItemValue);
		Assert.Contains("data-size=\"large\" data-keytip=\"C\" data-image=\"PenColor\"", color.GetHtml());
	}

	[Fact]
	public void BordersDropDownListsItsItemsInTwoGroups() {
		var borders = new RERChangeTableBordersCommand();
		Assert.False(borders.DropDownMode);
		// The drop-down's items are commands themselves: the eleven border commands from the table
		// above, in this order.
		var clients = borders.Items.Cast<RERCommandBase>().Select(i => i.ClientCommand).ToArray();
		Assert.Equal(new[] {
			RichEditClientCommand.ToggleTableCellsBottomBorder, RichEditClientCommand.ToggleTableCellsTopBorder,
			RichEditClientCommand.ToggleTableCellsLeftBorder, RichEditClientCommand.ToggleTableCellsRightBorder,
			RichEditClientCommand.ToggleTableCellNoBorder, RichEditClientCommand.ToggleTableCellAllBorders,
			RichEditClientCommand.ToggleTableCellOutsideBorders, RichEditClientCommand.ToggleTableCellInsideBorders,
			RichEditClientCommand.ToggleTableCellInsideHorizontalBorders, RichEditClientCommand.ToggleTableCellInsideVerticalBorders,
			RichEditClientCommand.ToggleShowTableGridLines }, clients);
		// Only item 4, No Border, sets BeginGroup. That splits the markup into two ul lists: four
		// items, then seven.
		Assert.Equal(new[] { 4 }, Enumerable.Range(0, 11).Where(i => borders.Items[i].BeginGroup));
		Assert.Equal(11, borders.Items.Count);
		string html = Flat(borders);
		Assert.Equal(2, Regex.Matches(html, "<ul>").Count);
		// The regex requires exactly four li elements in the first list, and the second list must
		// open with the No Border item carrying the rer-begin-group class.
		Assert.Matches("<ul>(<li>.*?</li>){4}</ul><ul><li><span class=\"rer-dropdown rer-begin-group\" data-command=\"ToggleTableCellNoBorder\"", html);
	}
}
