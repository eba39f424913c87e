/*
 * Binds a tree list data column to hyperlink editor settings. CreateEditProperties supplies a
 * HyperLinkProperties owned by this column, and PropertiesHyperLink reads the shared
 * PropertiesEdit back as that type.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.Web.UI;
	using System.ComponentModel;
	using System.Web.UI.WebControls;
	using DevExpress.Utils;
	using DevExpress.Web;
	using DevExpress.Web.Internal;
	using DevExpress.Data.Filtering;

	public class TreeListHyperLinkColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListHyperLinkColumnPropertiesHyperLink")
		]
		public HyperLinkProperties PropertiesHyperLink { get { return PropertiesEdit as HyperLinkProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Adds the typed accessor's name to the names the base class hides at design time.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesHyperLink"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit holds another type, the as cast makes PropertiesHyperLink return null.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new HyperLinkProperties(this);
		}
	}
}
