/*
 * Defines option objects for bookmarks and rulers, a view-state store for settings derived from
 * them, and spell-checker dictionary items. Option classes copy themselves through an Assign
 * chain: each override calls its base first, then copies its own properties only when the source
 * is of its own type. Assigning across types therefore copies just the shared part.
 * RichEditOptionsStateManager keeps non-default values in a StateBag and drops defaults.
 * SpellCheckerDictionary stores its two strings through its base item's property helpers, and its
 * collection creates and types those items.
 */
namespace DevExpress.Utils.Controls {
	public class BaseOptions {
		/// <summary>
		/// Empty root of the Assign chain; overrides call it first, so each level copies its own
		/// part in order from base to derived.
		/// </summary>
		public virtual void Assign(BaseOptions options) {
		}
	}
}
namespace DevExpress.XtraRichEdit {
	using System.Drawing;
	using DevExpress.Utils.Controls;
	using DevExpress.XtraRichEdit.Model;
	public enum ConflictNameAction { Rename, Keep, Skip }
	public enum PdfBookmarkDisplayMode { None, Default, Expanded }
	public enum RichEditBookmarkVisibility { Auto, Visible, Hidden }
	public class BookmarkOptions : BaseOptions {
		/// <summary>
		/// Shared initial color of every new BookmarkOptions; being static readonly, all instances
		/// start from this one value.
		/// </summary>
		protected internal static readonly Color defaultColor = Color.FromArgb(0x99, 0x99, 0x99);
		/// <summary>
		/// Initial values: Rename on name conflict, no bookmarks in the PDF pane, Auto visibility
		/// and case-sensitive names.
		/// </summary>
		ConflictNameAction conflictNameResolution = ConflictNameAction.Rename;
		PdfBookmarkDisplayMode displayInPdf = PdfBookmarkDisplayMode.None;
		Color color = defaultColor;
		RichEditBookmarkVisibility visibility = RichEditBookmarkVisibility.Auto;
		bool caseSensitiveNames = true;
		public virtual ConflictNameAction ConflictNameResolution { get { return conflictNameResolution; } set { conflictNameResolution = value; } }
		public virtual PdfBookmarkDisplayMode DisplayBookmarksInPdfNavigationPane { get { return displayInPdf; } set { displayInPdf = value; } }
		public virtual Color Color { get { return color; } set { color = value; } }
		public virtual RichEditBookmarkVisibility Visibility { get { return visibility; } set { visibility = value; } }
		public virtual bool CaseSensitiveNames { get { return caseSensitiveNames; } set { caseSensitiveNames = value; } }
		public override void Assign(BaseOptions options) {
			base.Assign(options);
			// The as cast yields null for a null source or one of another options type; the method
			// then returns after base.Assign and leaves all five values unchanged.
			BookmarkOptions source = options as BookmarkOptions;
			if(source == null) return;
			// Copies through the virtual setters rather than the fields, so a subclass that
			// overrides a property also sees assigned values.
			ConflictNameResolution = source.ConflictNameResolution;
			DisplayBookmarksInPdfNavigationPane = source.DisplayBookmarksInPdfNavigationPane;
			Color = source.Color;
			Visibility = source.Visibility;
			CaseSensitiveNames = source.CaseSensitiveNames;
		}
	}
	public class RulerOptions : BaseOptions {
		RichEditRulerVisibility visibility = RichEditRulerVisibility.Auto;
		public virtual RichEditRulerVisibility Visibility { get { return visibility; } set { visibility = value; } }
		public override void Assign(BaseOptions options) {
			base.Assign(options);
			RulerOptions source = options as RulerOptions;
			// Only Visibility lives at this level; HorizontalRulerOptions adds its three flags on
			// top.
			if(source != null) Visibility = source.Visibility;
		}
	}
	public class HorizontalRulerOptions : RulerOptions {
		/// <summary>
		/// All three ruler indicators start shown.
		/// </summary>
		bool showLeftIndent = true, showRightIndent = true, showTabs = true;
		public virtual bool ShowLeftIndent { get { return showLeftIndent; } set { showLeftIndent = value; } }
		public virtual bool ShowRightIndent { get { return showRightIndent; } set { showRightIndent = value; } }
		public virtual bool ShowTabs { get { return showTabs; } set { showTabs = value; } }
		public override void Assign(BaseOptions options) {
			// RulerOptions.Assign runs first and copies Visibility. If the source is a plain
			// RulerOptions, the cast below fails and the three Show flags keep their current
			// values.
			base.Assign(options);
			HorizontalRulerOptions source = options as HorizontalRulerOptions;
			if(source == null) return;
			ShowLeftIndent = source.ShowLeftIndent;
			ShowRightIndent = source.ShowRightIndent;
			ShowTabs = source.ShowTabs;
		}
	}
}
namespace DevExpress.XtraRichEdit.Model {
	/// <summary>
	/// Used by RulerOptions.Visibility, which starts at Auto.
	/// </summary>
	public enum RichEditRulerVisibility { Auto, Visible, Hidden }
}
namespace DevExpress.Office.Model {
	public enum BorderLineStyle { None, Single, Dotted, DashSmallGap, Dashed, DotDash, DotDotDash, Double, Wave }
}
namespace DevExpress.Web.ASPxRichEdit.Internal {
	using System.Web.UI;
	/// <summary>Keeps the values of settings that derive from the editor's option classes in a StateBag.</summary>
	public class RichEditOptionsStateManager : IStateManager {
		/// <summary>
		/// Holds only values that differ from their defaults; a missing entry reads back as the
		/// default passed to GetPropertyValue.
		/// </summary>
		readonly StateBag viewState = new StateBag();
		public T GetPropertyValue<T>(string name, T defaultValue) {
			object value = viewState[name];
			// A null entry means unset; otherwise the stored object is cast to T, so reading a
			// name with a different T than it was written with throws InvalidCastException.
			return value == null ? defaultValue : (T)value;
		}
		public void SetPropertyValue<T>(string name, T defaultValue, T value) {
			// object.Equals handles null on either side, so a null value with a null default
			// counts as the default.
			if(!object.Equals(value, defaultValue))
				viewState[name] = value;
			else if(viewState[name] != null) {
				// While tracking, writing the default marks the entry dirty, so the reset is saved
				// with view state. Removing it instead would leave a value set before tracking in
				// place on the next request. Before tracking nothing is persisted yet, so the
				// entry is simply removed.
				if(((IStateManager)viewState).IsTrackingViewState) viewState[name] = defaultValue;
				else viewState.Remove(name);
			}
		}
		/// <summary>
		/// The IStateManager members forward to the inner StateBag, so an owner can track, save and
		/// load these settings as one unit.
		/// </summary>
		bool IStateManager.IsTrackingViewState { get { return ((IStateManager)viewState).IsTrackingViewState; } }
		void IStateManager.TrackViewState() { ((IStateManager)viewState).TrackViewState(); }
		object IStateManager.SaveViewState() { return ((IStateManager)viewState).SaveViewState(); }
		void IStateManager.LoadViewState(object state) { ((IStateManager)viewState).LoadViewState(state); }
	}
	/// <summary>
	/// Gives access to the RichEditOptionsStateManager of a settings object.
	/// </summary>
	public interface ISettingsWithExternalStateManager {
		RichEditOptionsStateManager StateManager { get; }
	}
}
namespace DevExpress.Web.ASPxRichEdit {
	using System.Collections.Generic;
	public abstract class ASPxRichEditSettingsBase : PropertiesBase {
		protected ASPxRichEditSettingsBase() : base() { }
		protected ASPxRichEditSettingsBase(IPropertiesOwner owner) : base(owner) { }
	}
	public class DevExpressWebASPxRichEditLocalizedDescriptionAttribute : WebLocalizedDescriptionAttribute {
		/// <summary>
		/// Keyed by description keys of spell-checker settings properties.
		/// </summary>
		static readonly Dictionary<string, string> texts = new Dictionary<string, string> {
			{ "ASPxRichEditSpellCheckerSettingsEnabled", "Turns spell checking on." },
			{ "ASPxRichEditSpellCheckerSettingsLevenshteinDistance", "The most edits a suggestion may be away from the misspelled word." },
			{ "ASPxRichEditSpellCheckerSettingsSuggestionCount", "How many suggestions to offer." },
			{ "ASPxRichEditSpellCheckerSettingsCulture", "The language of the text being checked." },
			{ "ASPxRichEditSpellCheckerSettingsDictionaries", "The dictionaries the spell checker uses." },
			{ "ASPxRichEditSpellCheckerSettingsOptionsSpelling", "Which words the spell checker skips." },
		};
		public DevExpressWebASPxRichEditLocalizedDescriptionAttribute(string key) : base(key) { }
		protected override string GetLocalizedText(string key) {
			string text;
			// Returns null rather than the key for an unknown key, unlike the enum localizers,
			// which fall back to the name.
			return texts.TryGetValue(key, out text) ? text : null;
		}
	}
}
namespace DevExpress.Web.ASPxSpellChecker {
	using System.ComponentModel;
	public class SpellCheckerDictionary : CollectionItem {
		public SpellCheckerDictionary() { }
		/// <summary>
		/// Sets both values through the property setters, so they land in the item's property store
		/// just like later assignments.
		/// </summary>
		public SpellCheckerDictionary(string dictionaryPath, string culture) {
			DictionaryPath = dictionaryPath;
			Culture = culture;
		}
		[DefaultValue(""), NotifyParentProperty(true)]
		public string DictionaryPath {
			// Stored under "DictionaryPath" with an empty default, which is what reads back while
			// unset.
			get { return GetStringProperty("DictionaryPath", string.Empty); }
			set { SetStringProperty("DictionaryPath", string.Empty, value); }
		}
		[DefaultValue(""), NotifyParentProperty(true)]
		public string Culture {
			get { return GetStringProperty("Culture", string.Empty); }
			set { SetStringProperty("Culture", string.Empty, value); }
		}
		public override void Assign(CollectionItem source) {
			base.Assign(source);
			SpellCheckerDictionary src = source as SpellCheckerDictionary;
			// A source of another item type leaves both strings unchanged after base.Assign.
			if(src == null) return;
			DictionaryPath = src.DictionaryPath;
			Culture = src.Culture;
		}
		/// <summary>
		/// Returns the path, which is empty for an item created without one.
		/// </summary>
		public override string ToString() { return DictionaryPath; }
	}
	public class SpellCheckerDictionaryCollection : Collection {
		/// <summary>
		/// Hides the base indexer to return the typed item; the cast fails if the list holds
		/// another type.
		/// </summary>
		public new SpellCheckerDictionary this[int index] { get { return (SpellCheckerDictionary)List[index]; } }
		/// <summary>
		/// Builds the item with both values, appends it and returns it so the caller can set more
		/// on it.
		/// </summary>
		public SpellCheckerDictionary Add(string dictionaryPath, string culture) {
			SpellCheckerDictionary item = new SpellCheckerDictionary(dictionaryPath, culture);
			Add(item);
			return item;
		}
		/// <summary>
		/// Reports SpellCheckerDictionary as the item type this collection holds.
		/// </summary>
		protected override System.Type GetKnownType() { return typeof(SpellCheckerDictionary); }
	}
}
