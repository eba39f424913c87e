/*
 * Binds a tree list data column to button-edit editor settings. CreateEditProperties supplies a
 * ButtonEditProperties owned by this column, and PropertiesButtonEdit reads the shared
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

	public class TreeListButtonEditColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListButtonEditColumnPropertiesButtonEdit")
		]
		public ButtonEditProperties PropertiesButtonEdit { get { return PropertiesEdit as ButtonEditProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Appends the typed accessor's name to whatever names the base class already hides at
			// design time.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesButtonEdit"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit ever holds another type, the as cast makes PropertiesButtonEdit return
		/// null rather than throw.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new ButtonEditProperties(this);
		}
	}
}
