/*
 * Binds a tree list data column to spin editor settings. CreateEditProperties supplies a
 * SpinEditProperties owned by this column, and PropertiesSpinEdit reads the shared PropertiesEdit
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

	public class TreeListSpinEditColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSpinEditColumnPropertiesSpinEdit")
		]
		public SpinEditProperties PropertiesSpinEdit { get { return PropertiesEdit as SpinEditProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Adds the typed accessor's name to the names the base class hides at design time.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesSpinEdit"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit holds another type, the as cast makes PropertiesSpinEdit return null.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new SpinEditProperties(this);
		}
	}
}
