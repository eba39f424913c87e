<%@ Page Language="C#" %>
<%@ Import Namespace="DevExpress.Web.ASPxRichEdit" %>
<%@ Import Namespace="DevExpress.XtraRichEdit.Model" %>
<script runat="server">
	readonly ASPxRichEditSpellCheckerSettings spelling = new ASPxRichEditSpellCheckerSettings();
	readonly ASPxRichEditHorizontalRulerSettings ruler = new ASPxRichEditHorizontalRulerSettings();
	readonly ASPxRichEditBookmarkSettings bookmarks = new ASPxRichEditBookmarkSettings();
	readonly RERCommandBase[] commands = {
		new RERHeaderOffsetCommand(), new RERToggleFirstRowCommand(),
		new RERChangeCurrentBorderRepositoryItemLineThicknessCommand(), new RERChangeTableBordersCommand()
	};
	protected void Page_Load(object sender, EventArgs e) {
		spelling.Enabled = Request.QueryString["spell"] == "on";
		spelling.Dictionaries.Add("~/App_Data/en_US.dic", "en-US");
		ruler.Visibility = (RichEditRulerVisibility)Enum.Parse(typeof(RichEditRulerVisibility), Request.QueryString["ruler"] ?? "Auto");
		ruler.ShowTabs = false;
	}
</script>
<html>
<body>
<h1>Rich edit settings and table ribbon</h1>
<ul>
<li>Spell checking: <%= spelling.Enabled ? "on" : "off" %>, <%= spelling.SuggestionCount %> suggestions, dictionary <%= spelling.Dictionaries[0] %></li>
<li>Ruler: <%= ruler.Visibility %>, tabs <%= ruler.ShowTabs ? "shown" : "hidden" %></li>
<li>Bookmarks: <%= bookmarks.Visibility %>, color <%= System.Drawing.ColorTranslator.ToHtml(bookmarks.Color) %></li>
</ul>
<div class="ribbon">
<% foreach(RERCommandBase command in commands) { %><%= command.GetHtml() %>
<% } %></div>
</body>
</html>
