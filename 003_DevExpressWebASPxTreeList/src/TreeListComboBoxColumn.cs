/*
 * Binds a tree list data column to combo box editor settings. CreateEditProperties supplies a
 * ComboBoxProperties owned by this column, and PropertiesComboBox reads the shared PropertiesEdit
 * back as that type.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.Web.UI;
	using System.ComponentModel;
	using System.Web.UI.WebControls;
	using DevExpress.Utils;
	using DevExpress.Web;
	using DevExpress.Web.Internal;
	using DevExpress.Data.Filtering;

	public class TreeListComboBoxColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListComboBoxColumnPropertiesComboBox")
		]
		public ComboBoxProperties PropertiesComboBox { get { return PropertiesEdit as ComboBoxProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Adds the typed accessor's name to the base list of names hidden at design time.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesComboBox"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit holds another type, the as cast makes PropertiesComboBox return null.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new ComboBoxProperties(this);
		}
	}
}
