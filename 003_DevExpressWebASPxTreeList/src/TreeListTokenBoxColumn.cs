/*
 * Binds a tree list data column to token box editor settings. CreateEditProperties supplies a
 * TokenBoxProperties owned by this column, and PropertiesTokenBox reads the shared PropertiesEdit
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

	public class TreeListTokenBoxColumn : TreeListEditDataColumn {
		#region Properties
		[
		Category("Behavior"), NotifyParentProperty(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListTokenBoxColumnPropertiesTokenBox")
		]
		public TokenBoxProperties PropertiesTokenBox { get { return PropertiesEdit as TokenBoxProperties; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Appends the typed accessor's name to the base class's design-time hidden names.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesTokenBox"
			});
		}
		#endregion
		/// <summary>
		/// If PropertiesEdit holds another type, the as cast makes PropertiesTokenBox return null.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new TokenBoxProperties(this);
		}
	}
}
