/*
 * Binds a tree list data column to memo editor settings. CreateEditProperties supplies a
 * MemoProperties owned by this column, and PropertiesMemo reads the shared PropertiesEdit back as
 * that type.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.Web.UI;
	using System.ComponentModel;
	using System.Web.UI.WebControls;
	using DevExpress.Web;
	using DevExpress.Utils;
	using DevExpress.Web.Internal;
	using DevExpress.Data.Filtering;

	public class TreeListMemoColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListMemoColumnPropertiesMemo"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public MemoProperties PropertiesMemo { get { return PropertiesEdit as MemoProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Adds the typed accessor's name to the base list of design-time hidden names.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesMemo"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit holds another type, the as cast makes PropertiesMemo return null.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new MemoProperties(this);
		}
	}
}
