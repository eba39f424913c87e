/*
 * Defines two tree list columns that display images. One creates ImageEditProperties and the other
 * BinaryImageEditProperties, each exposed through a typed accessor. Those accessors use a direct
 * cast, so a PropertiesEdit of another type throws InvalidCastException instead of returning null.
 * Both columns pin sorting off: AllowSort reads False, SortOrder reads None and SortIndex reads
 * -1, and the setters throw away any value given.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.Web.UI;
	using System.ComponentModel;
	using System.Web.UI.WebControls;
	using DevExpress.Utils;
	using DevExpress.Web;
	using DevExpress.Data.Filtering;
	using DevExpress.Data;
	using DevExpress.Web.Internal;

	public class TreeListImageColumn : TreeListEditDataColumn {
		#region PROPERTIES
		[
		Category("Behavior"), NotifyParentProperty(true),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListImageColumnPropertiesImage"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public ImageEditProperties PropertiesImage { get { return (ImageEditProperties)PropertiesEdit; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Adds the typed accessor's name to the base class's design-time hidden names.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesImage"
			});
		}
		#endregion
		#region The following properties are actually read-only
		/// <summary>
		/// These three setters accept a value and ignore it, so setting SortIndex to 2 still leaves
		/// SortIndex reading -1. ReadOnly(true) marks them read-only for property grids.
		/// </summary>
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListImageColumnAllowSort"), DefaultValue(DefaultBoolean.False), ReadOnly(true)]
		public override DefaultBoolean AllowSort {
			get { return DefaultBoolean.False; }
			set { }
		}
		/// <summary>
		/// Always None, so this column never reports a sort direction.
		/// </summary>
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListImageColumnSortOrder"), DefaultValue(ColumnSortOrder.None), ReadOnly(true)]
		public override ColumnSortOrder SortOrder {
			get { return ColumnSortOrder.None; }
			set { }
		}
		/// <summary>
		/// Always -1, meaning the column holds no place in a sort order.
		/// </summary>
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListImageColumnSortIndex"), DefaultValue(-1), ReadOnly(true)]
		public override int SortIndex {
			get { return -1; }
			set { }
		}
		#endregion
		/// <summary>
		/// The editor settings are built without passing the column, unlike the editor columns that
		/// call a constructor with this.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new ImageEditProperties();
		}
	}

	/// <summary>
	/// Same fixed no-sort rule and typed-accessor pattern as TreeListImageColumn, but with binary
	/// image editor settings.
	/// </summary>
	public class TreeListBinaryImageColumn : TreeListEditDataColumn {
		#region PROPERTIES
		[
		Category("Behavior"), NotifyParentProperty(true),
		DevExpressWebASPxTreeListLocalizedDescription("TreeListBinaryImageColumnPropertiesBinaryImage"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public BinaryImageEditProperties PropertiesBinaryImage { get { return (BinaryImageEditProperties)PropertiesEdit; } }

		protected override string[] GetDesignTimeHiddenPropertyNames() {
			// Appends the typed accessor's name to the base class's hidden names.
			return DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(), new[] {
				"PropertiesBinaryImage"
			});
		}
		#endregion
		#region The following properties are actually read-only
		/// <summary>
		/// As in TreeListImageColumn, assigning any of these three properties has no effect.
		/// </summary>
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListBinaryImageColumnAllowSort"), DefaultValue(DefaultBoolean.False), ReadOnly(true)]
		public override DefaultBoolean AllowSort {
			get { return DefaultBoolean.False; }
			set { }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListBinaryImageColumnSortOrder"), DefaultValue(ColumnSortOrder.None), ReadOnly(true)]
		public override ColumnSortOrder SortOrder {
			get { return ColumnSortOrder.None; }
			set { }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListBinaryImageColumnSortIndex"), DefaultValue(-1), ReadOnly(true)]
		public override int SortIndex {
			get { return -1; }
			set { }
		}
		#endregion
		/// <summary>
		/// Built without an owner argument, like ImageEditProperties above.
		/// </summary>
		protected override EditPropertiesBase CreateEditProperties() {
			return new BinaryImageEditProperties();
		}
	}
}
