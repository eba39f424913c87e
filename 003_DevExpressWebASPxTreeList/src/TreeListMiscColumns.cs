/*
 * Defines three tree list data columns, for a progress bar, a color editor and a time editor. Each
 * overrides CreateEditProperties to build its editor settings without an owner argument. Each also
 * exposes those settings through a typed accessor that casts PropertiesEdit directly, so a
 * mismatched type throws InvalidCastException rather than yielding null. Each adds its accessor's
 * name to the base list of design-time hidden properties.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.Web.UI;
	using System.ComponentModel;
	using System.Web.UI.WebControls;
	using DevExpress.Utils;
	using DevExpress.Web;
	using DevExpress.Web.Internal;
	using DevExpress.Data.Filtering;

	public class TreeListProgressBarColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListProgressBarColumnPropertiesProgressBar")
		]
		public ProgressBarProperties PropertiesProgressBar { get { return (ProgressBarProperties)PropertiesEdit; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Appends the progress bar accessor's name to the base class's hidden names.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesProgressBar"
			});
		}
		#endregion
		/// <summary>
		/// No owner argument is passed, unlike editor columns that construct their settings with
		/// this.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new ProgressBarProperties();
		}
	}
	/// <summary>
	/// Same pattern as the progress bar column, with color editor settings.
	/// </summary>
	public class TreeListColorEditColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListColorEditColumnPropertiesColorEdit")
		]
		public ColorEditProperties PropertiesColorEdit { get { return (ColorEditProperties)PropertiesEdit; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesColorEdit"
			});
		}
		#endregion
		/// <summary>
		/// Must return ColorEditProperties, or PropertiesColorEdit throws on its cast.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new ColorEditProperties();
		}
	}
	/// <summary>
	/// Same pattern again, with time editor settings.
	/// </summary>
	public class TreeListTimeEditColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListTimeEditColumnPropertiesTimeEdit")
		]
		public TimeEditProperties PropertiesTimeEdit { get { return (TimeEditProperties)PropertiesEdit; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesTimeEdit"
			});
		}
		#endregion
		/// <summary>
		/// Must return TimeEditProperties, or PropertiesTimeEdit throws on its cast.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new TimeEditProperties();
		}
	}
}
