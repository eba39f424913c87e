/*
 * Spell-checker settings for the web rich editor, made of scalar options plus two owned child
 * objects. Enabled, LevenshteinDistance, SuggestionCount and Culture are stored through the base
 * class's typed Get/Set helpers, keyed by name. Dictionaries and OptionsSpelling are created in
 * the constructor and exposed read-only. Assign copies the scalars and delegates to each child's
 * Assign inside a BeginUpdate/EndUpdate bracket. GetStateManagedObjects hands both children to the
 * base as its state-managed objects. ASPxRichEditOptionsSpelling holds six boolean ignore flags
 * that use the same storage and copy pattern.
 */
namespace DevExpress.Web.ASPxRichEdit {
	using System.ComponentModel;
	using System.Globalization;
	using System.Web.UI;
	using DevExpress.Utils;
	using DevExpress.Web.ASPxSpellChecker;
	using DevExpress.Web.Internal;
	public class ASPxRichEditSpellCheckerSettings : ASPxRichEditSettingsBase {
		/// <summary>
		/// Assigned only in the constructor; the getters return these instances, so callers edit
		/// them in place.
		/// </summary>
		SpellCheckerDictionaryCollection dictionaries;
		ASPxRichEditOptionsSpelling optionsSpelling;
		public ASPxRichEditSpellCheckerSettings() {
			this.dictionaries = new SpellCheckerDictionaryCollection();
			this.optionsSpelling = new ASPxRichEditOptionsSpelling();
		}
		[NotifyParentProperty(true), DefaultValue(false), AutoFormatDisable, DevExpressWebASPxRichEditLocalizedDescription("ASPxRichEditSpellCheckerSettingsEnabled")]
		public bool Enabled {
			get { return GetBoolProperty("Enabled", false); }
			set { SetBoolProperty("Enabled", false, value); }
		}
		[NotifyParentProperty(true), DefaultValue(4), AutoFormatDisable, DevExpressWebASPxRichEditLocalizedDescription("ASPxRichEditSpellCheckerSettingsLevenshteinDistance")]
		public int LevenshteinDistance {
			get { return GetIntProperty("LevenshteinDistance", 4); }
			set {
				// The check runs before the store and is named for negatives only, while
				// SuggestionCount's check also covers zero.
				CommonUtils.CheckNegativeValue(value, "LevenshteinDistance");
				SetIntProperty("LevenshteinDistance", 4, value);
			}
		}
		[NotifyParentProperty(true), DefaultValue(5), AutoFormatDisable, DevExpressWebASPxRichEditLocalizedDescription("ASPxRichEditSpellCheckerSettingsSuggestionCount")]
		public int SuggestionCount {
			get { return GetIntProperty("SuggestionCount", 5); }
			set {
				CommonUtils.CheckNegativeOrZeroValue(value, "SuggestionCount");
				SetIntProperty("SuggestionCount", 5, value);
			}
		}
		/// <summary>
		/// A CultureInfo cannot be a constant attribute argument, so the default is written as a
		/// null reference, matching the null passed to the helpers.
		/// </summary>
		[DefaultValue((string)null), NotifyParentProperty(true), AutoFormatDisable, DevExpressWebASPxRichEditLocalizedDescription("ASPxRichEditSpellCheckerSettingsCulture")]
		public CultureInfo Culture {
			// The as cast returns null rather than throwing when the stored object is not a
			// CultureInfo, so callers must expect null.
			get { return GetObjectProperty("Culture", null) as CultureInfo; }
			set { SetObjectProperty("Culture", null, value); }
		}
		/// <summary>
		/// InnerProperty persistence writes the collection as nested markup inside the control's
		/// tag, and with no setter its contents change only through the collection.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), MergableProperty(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), AutoFormatDisable, DevExpressWebASPxRichEditLocalizedDescription("ASPxRichEditSpellCheckerSettingsDictionaries")]
		public SpellCheckerDictionaryCollection Dictionaries {
			get { return this.dictionaries; }
		}
		[PersistenceMode(PersistenceMode.InnerProperty), MergableProperty(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true), AutoFormatDisable, DevExpressWebASPxRichEditLocalizedDescription("ASPxRichEditSpellCheckerSettingsOptionsSpelling")]
		public ASPxRichEditOptionsSpelling OptionsSpelling {
			get { return this.optionsSpelling; }
		}
		/// <summary>
		/// The finally block ensures EndUpdate closes the bracket even if any copy step throws.
		/// </summary>
		public override void Assign(PropertiesBase source) {
			this.BeginUpdate();
			try {
				base.Assign(source);
				ASPxRichEditSpellCheckerSettings settings = source as ASPxRichEditSpellCheckerSettings;
				if(settings != null) {
					this.Enabled = settings.Enabled;
					this.SuggestionCount = settings.SuggestionCount;
					this.LevenshteinDistance = settings.LevenshteinDistance;
					this.Culture = settings.Culture;
					// Children are copied through their own Assign rather than by swapping
					// references, so each settings object keeps its own instances.
					this.Dictionaries.Assign(settings.Dictionaries);
					this.OptionsSpelling.Assign(settings.OptionsSpelling);
				}
			}
			finally {
				this.EndUpdate();
			}
		}
		/// <summary>
		/// A new state-managed child must be added to this array as well.
		/// </summary>
		protected override IStateManager[] GetStateManagedObjects() {
			return new IStateManager[] { this.OptionsSpelling, this.Dictionaries };
		}
	}
	/// <summary>
	/// Five of the six flags default to true; IgnoreRepeatedWords defaults to false.
	/// </summary>
	public class ASPxRichEditOptionsSpelling : ASPxRichEditSettingsBase {
		public ASPxRichEditOptionsSpelling() {
		}
		[NotifyParentProperty(true), DefaultValue(true), AutoFormatDisable]
		public bool IgnoreUpperCaseWords {
			get { return GetBoolProperty("IgnoreUpperCaseWords", true); }
			set { SetBoolProperty("IgnoreUpperCaseWords", true, value); }
		}
		[NotifyParentProperty(true), DefaultValue(true), AutoFormatDisable]
		public bool IgnoreMixedCaseWords {
			get { return GetBoolProperty("IgnoreMixedCaseWords", true); }
			set { SetBoolProperty("IgnoreMixedCaseWords", true, value); }
		}
		[NotifyParentProperty(true), DefaultValue(true), AutoFormatDisable]
		public bool IgnoreWordsWithNumbers {
			get { return GetBoolProperty("IgnoreWordsWithNumbers", true); }
			set { SetBoolProperty("IgnoreWordsWithNumbers", true, value); }
		}
		[NotifyParentProperty(true), DefaultValue(false), AutoFormatDisable]
		public bool IgnoreRepeatedWords {
			get { return GetBoolProperty("IgnoreRepeatedWords", false); }
			set { SetBoolProperty("IgnoreRepeatedWords", false, value); }
		}
		[NotifyParentProperty(true), DefaultValue(true), AutoFormatDisable]
		public bool IgnoreEmails {
			get { return GetBoolProperty("IgnoreEmails", true); }
			set { SetBoolProperty("IgnoreEmails", true, value); }
		}
		[NotifyParentProperty(true), DefaultValue(true), AutoFormatDisable]
		public bool IgnoreUri {
			get { return GetBoolProperty("IgnoreUri", true); }
			set { SetBoolProperty("IgnoreUri", true, value); }
		}
		/// <summary>
		/// There is no update bracket here; when the parent's Assign calls this method, it already
		/// runs inside the parent's bracket.
		/// </summary>
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			ASPxRichEditOptionsSpelling options = source as ASPxRichEditOptionsSpelling;
			if(options != null) {
				this.IgnoreMixedCaseWords = options.IgnoreMixedCaseWords;
				this.IgnoreRepeatedWords = options.IgnoreRepeatedWords;
				this.IgnoreUpperCaseWords = options.IgnoreUpperCaseWords;
				this.IgnoreUri = options.IgnoreUri;
				this.IgnoreWordsWithNumbers = options.IgnoreWordsWithNumbers;
				this.IgnoreEmails = options.IgnoreEmails;
			}
		}
	}
}
