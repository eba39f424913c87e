/*
 * Tests settings classes for their defaults, range checks, Assign copying and view-state round
 * trips. RoundTrip saves one manager's state, writes it to a string with LosFormatter, reads it
 * back and loads it into a fresh target. The manager delegate lets the same helper work whether
 * the state lives on the settings object or, as with bookmark and ruler settings, in an external
 * manager from ISettingsWithExternalStateManager. Values are changed after TrackViewState, so the
 * saved state holds the values each test expects to come back.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Web.UI;
using DevExpress.Web.ASPxRichEdit;
using DevExpress.Web.ASPxRichEdit.Internal;
using DevExpress.Web.ASPxSpellChecker;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Model;
using Xunit;

public class SettingsTests {
	// saves the state, passes it through the page's view-state formatter and loads it into target
	static T RoundTrip<T>(IStateManager source, T target, Func<T, IStateManager> manager) {
		var sw = new System.IO.StringWriter();
		new LosFormatter().Serialize(sw, source.SaveViewState());
		// Going through the formatter's string form, not handing the object over directly, means
		// the saved state must survive serialization.
		manager(target).LoadViewState(new LosFormatter().Deserialize(sw.ToString()));
		return target;
	}
	/// <summary>
	/// The cast throws InvalidCastException if the settings do not implement
	/// ISettingsWithExternalStateManager.
	/// </summary>
	static IStateManager External(object settings) { return ((ISettingsWithExternalStateManager)settings).StateManager; }

	[Fact]
	public void SpellCheckerDefaultsRangesAssignAndViewState() {
		var s = new ASPxRichEditSpellCheckerSettings();
		Assert.False(s.Enabled);
		Assert.Equal(4, s.LevenshteinDistance);
		Assert.Equal(5, s.SuggestionCount);
		Assert.True(s.OptionsSpelling.IgnoreUri);
		Assert.False(s.OptionsSpelling.IgnoreRepeatedWords);
		// A LevenshteinDistance of 0 is accepted, -1 is rejected, and a SuggestionCount of 0 is
		// rejected. Rejected assignments leave the earlier values 0 and 5 in place.
		s.LevenshteinDistance = 0;
		Assert.Throws<ArgumentOutOfRangeException>(() => s.LevenshteinDistance = -1);
		Assert.Throws<ArgumentOutOfRangeException>(() => s.SuggestionCount = 0);
		Assert.Equal(0, s.LevenshteinDistance);
		Assert.Equal(5, s.SuggestionCount);

		((IStateManager)s).TrackViewState();
		s.Enabled = true;
		s.SuggestionCount = 8;
		s.Culture = new CultureInfo("de-DE");
		s.OptionsSpelling.IgnoreUri = false;
		s.Dictionaries.Add("~/Dictionaries/de.dic", "de-DE");
		// Spell checker settings are their own manager, so the manager function is the identity.
		var loaded = RoundTrip(s, new ASPxRichEditSpellCheckerSettings(), x => x);
		Assert.True(loaded.Enabled);
		Assert.Equal(8, loaded.SuggestionCount);
		Assert.Equal("de-DE", loaded.Culture.Name);
		Assert.False(loaded.OptionsSpelling.IgnoreUri);
		Assert.Equal("~/Dictionaries/de.dic", Assert.IsType<SpellCheckerDictionary>(Assert.Single(loaded.Dictionaries)).DictionaryPath);

		var copy = new ASPxRichEditSpellCheckerSettings();
		copy.Dictionaries.Add("old.dic", "en-US");
		// Assign replaces the copy's dictionaries rather than appending: old.dic is gone and the
		// single entry is the de-DE one.
		copy.Assign(s);
		Assert.True(copy.Enabled);
		Assert.Equal(8, copy.SuggestionCount);
		Assert.False(copy.OptionsSpelling.IgnoreUri);
		Assert.Equal("de-DE", Assert.IsType<SpellCheckerDictionary>(Assert.Single(copy.Dictionaries)).Culture);
	}

	[Fact]
	public void BookmarkSettingsKeepStateInTheExternalManagerAndAssign() {
		var s = new ASPxRichEditBookmarkSettings();
		Assert.Equal(RichEditBookmarkVisibility.Auto, s.Visibility);
		Assert.Equal(ConflictNameAction.Rename, s.ConflictNameResolution);
		Assert.True(s.CaseSensitiveNames);
		Assert.Equal(new BookmarkOptions().Color, s.Color);
		External(s).TrackViewState();
		s.Visibility = RichEditBookmarkVisibility.Hidden;
		s.Color = Color.Red;
		s.CaseSensitiveNames = false;
		s.DisplayBookmarksInPdfNavigationPane = PdfBookmarkDisplayMode.Expanded;
		var loaded = RoundTrip(External(s), new ASPxRichEditBookmarkSettings(), External);
		Assert.Equal(RichEditBookmarkVisibility.Hidden, loaded.Visibility);
		// Colours are compared by ARGB because Color.Equals also compares whether a colour is a
		// named one, which a loaded value may not be.
		Assert.Equal(Color.Red.ToArgb(), loaded.Color.ToArgb());
		Assert.False(loaded.CaseSensitiveNames);
		Assert.Equal(PdfBookmarkDisplayMode.Expanded, loaded.DisplayBookmarksInPdfNavigationPane);

		var copy = new ASPxRichEditBookmarkSettings();
		copy.Assign(s);
		Assert.Equal(RichEditBookmarkVisibility.Hidden, copy.Visibility);
		Assert.False(copy.CaseSensitiveNames);
		Assert.Equal(PdfBookmarkDisplayMode.Expanded, copy.DisplayBookmarksInPdfNavigationPane);
	}

	[Fact]
	public void RulerSettingsAssignAndResetToDefaultSurvivesViewState() {
		var s = new ASPxRichEditHorizontalRulerSettings { Visibility = RichEditRulerVisibility.Hidden, ShowTabs = false };
		var copy = new ASPxRichEditHorizontalRulerSettings();
		copy.Assign(s);
		Assert.Equal(RichEditRulerVisibility.Hidden, copy.Visibility);
		Assert.False(copy.ShowTabs);
		// ShowLeftIndent was never set on the source, so the copy keeps its default, true.
		Assert.True(copy.ShowLeftIndent);
		// declared value (before tracking) set back to the default by code: the reset must be saved
		External(s).TrackViewState();
		s.ShowTabs = true;
		s.Visibility = RichEditRulerVisibility.Auto;
		// The target declares the non-default values as page markup would, so loading must
		// overwrite them with the defaults restored in code.
		var page = new ASPxRichEditHorizontalRulerSettings { Visibility = RichEditRulerVisibility.Hidden, ShowTabs = false };
		RoundTrip(External(s), page, External);
		Assert.True(page.ShowTabs);
		Assert.Equal(RichEditRulerVisibility.Auto, page.Visibility);
	}
}
