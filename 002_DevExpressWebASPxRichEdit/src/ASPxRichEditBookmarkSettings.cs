/*
 * Bookmark options for the web rich editor that keep every overridden value in a per-instance
 * RichEditOptionsStateManager rather than in base-class storage. Each property passes its own name
 * as the key, plus a default, on both get and set. The manager is reachable only through the
 * explicitly implemented ISettingsWithExternalStateManager. Assign runs the base copy first, then
 * copies the five overridden values when the source is this same type.
 */
namespace DevExpress.Web.ASPxRichEdit {
	using System.ComponentModel;
	using System.Drawing;
	using DevExpress.Utils.Controls;
	using DevExpress.Web.ASPxRichEdit.Internal;
	using DevExpress.XtraRichEdit;
	public class ASPxRichEditBookmarkSettings : BookmarkOptions, ISettingsWithExternalStateManager {
		/// <summary>
		/// One manager per instance, created with the object and never replaced, so every getter
		/// and setter below shares it.
		/// </summary>
		readonly RichEditOptionsStateManager stateManager = new RichEditOptionsStateManager();
		/// <summary>
		/// The explicit implementation keeps StateManager off the public surface; code must cast to
		/// the interface to reach it.
		/// </summary>
		RichEditOptionsStateManager ISettingsWithExternalStateManager.StateManager { get { return this.stateManager; } }
		/// <summary>
		/// Hidden from IntelliSense, the property grid and designer serialization, but it can still
		/// be set in code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override ConflictNameAction ConflictNameResolution {
			// The key string must match the setter's exactly, or writes would be stored under a
			// different entry than reads.
			get { return this.stateManager.GetPropertyValue("ConflictNameResolution", ConflictNameAction.Rename); }
			set { this.stateManager.SetPropertyValue("ConflictNameResolution", ConflictNameAction.Rename, value); }
		}
		[DefaultValue(PdfBookmarkDisplayMode.None)]
		public override PdfBookmarkDisplayMode DisplayBookmarksInPdfNavigationPane {
			get { return this.stateManager.GetPropertyValue("DisplayBookmarksInPdfNavigationPane", PdfBookmarkDisplayMode.None); }
			set { this.stateManager.SetPropertyValue("DisplayBookmarksInPdfNavigationPane", PdfBookmarkDisplayMode.None, value); }
		}
		public override Color Color {
			// There is no DefaultValue attribute here because a Color is not a compile-time
			// constant and cannot be an attribute argument.
			get { return this.stateManager.GetPropertyValue("Color", defaultColor); }
			set { this.stateManager.SetPropertyValue("Color", defaultColor, value); }
		}
		[DefaultValue(RichEditBookmarkVisibility.Auto)]
		public override RichEditBookmarkVisibility Visibility {
			get { return this.stateManager.GetPropertyValue("Visibility", RichEditBookmarkVisibility.Auto); }
			set { this.stateManager.SetPropertyValue("Visibility", RichEditBookmarkVisibility.Auto, value); }
		}
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool CaseSensitiveNames {
			get { return this.stateManager.GetPropertyValue("CaseSensitiveNames", true); }
			set { this.stateManager.SetPropertyValue("CaseSensitiveNames", true, value); }
		}
		public override void Assign(BaseOptions options) {
			// The base copy runs first, so the typed copies below have the final say for these
			// five properties.
			base.Assign(options);
			ASPxRichEditBookmarkSettings bookmarkOptions = options as ASPxRichEditBookmarkSettings;
			// A source of any other BaseOptions type receives only what base.Assign copies.
			if(bookmarkOptions != null) {
				this.Color = bookmarkOptions.Color;
				this.Visibility = bookmarkOptions.Visibility;
				this.ConflictNameResolution = bookmarkOptions.ConflictNameResolution;
				this.DisplayBookmarksInPdfNavigationPane = bookmarkOptions.DisplayBookmarksInPdfNavigationPane;
				this.CaseSensitiveNames = bookmarkOptions.CaseSensitiveNames;
			}
		}
		public ASPxRichEditBookmarkSettings() {
		}
	}
}
