/*
 * Binds a tree list data column to drop-down editor settings. CreateEditProperties supplies a
 * DropDownEditProperties owned by this column, and PropertiesDropDownEdit reads the shared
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

	public class TreeListDropDownEditColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListDropDownEditColumnPropertiesDropDownEdit")
		]
		public DropDownEditProperties PropertiesDropDownEdit { get { return PropertiesEdit as DropDownEditProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Appends the typed accessor's name to the base class's design-time hidden names.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesDropDownEdit"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit holds another type, the as cast makes PropertiesDropDownEdit return
		/// null.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new DropDownEditProperties(this);
		}
	}
}
