/*
 * Horizontal ruler options for the web rich editor that route the four overridden properties
 * through a per-instance RichEditOptionsStateManager. Each one is keyed by its property name and
 * passes the same default on read and write. That manager is exposed only through the
 * ISettingsWithExternalStateManager interface. Assign runs the base copy, then copies the four
 * values when the source is this same type.
 */
namespace DevExpress.Web.ASPxRichEdit {
	using System.ComponentModel;
	using DevExpress.Utils.Controls;
	using DevExpress.Web.ASPxRichEdit.Internal;
	using DevExpress.XtraRichEdit;
	using DevExpress.XtraRichEdit.Model;
	public class ASPxRichEditHorizontalRulerSettings : HorizontalRulerOptions, ISettingsWithExternalStateManager {
		readonly RichEditOptionsStateManager stateManager = new RichEditOptionsStateManager();
		RichEditOptionsStateManager ISettingsWithExternalStateManager.StateManager { get { return this.stateManager; } }
		/// <summary>
		/// Keep this attribute and the two literals below equal; the attribute is what designers
		/// treat as the default value.
		/// </summary>
		[DefaultValue(RichEditRulerVisibility.Auto)]
		public override RichEditRulerVisibility Visibility {
			get { return this.stateManager.GetPropertyValue("Visibility", RichEditRulerVisibility.Auto); }
			set { this.stateManager.SetPropertyValue("Visibility", RichEditRulerVisibility.Auto, value); }
		}
		[DefaultValue(true)]
		public override bool ShowLeftIndent {
			get { return this.stateManager.GetPropertyValue("ShowLeftIndent", true); }
			set { this.stateManager.SetPropertyValue("ShowLeftIndent", true, value); }
		}
		[DefaultValue(true)]
		public override bool ShowRightIndent {
			get { return this.stateManager.GetPropertyValue("ShowRightIndent", true); }
			set { this.stateManager.SetPropertyValue("ShowRightIndent", true, value); }
		}
		[DefaultValue(true)]
		public override bool ShowTabs {
			get { return this.stateManager.GetPropertyValue("ShowTabs", true); }
			set { this.stateManager.SetPropertyValue("ShowTabs", true, value); }
		}
		public override void Assign(BaseOptions options) {
			base.Assign(options);
			ASPxRichEditHorizontalRulerSettings settings = options as ASPxRichEditHorizontalRulerSettings;
			// Sources of other BaseOptions types get only the base copy.
			if(settings != null) {
				this.Visibility = settings.Visibility;
				this.ShowLeftIndent = settings.ShowLeftIndent;
				this.ShowRightIndent = settings.ShowRightIndent;
				this.ShowTabs = settings.ShowTabs;
			}
		}
	}
}
