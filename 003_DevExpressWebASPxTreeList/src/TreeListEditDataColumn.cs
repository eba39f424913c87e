/*
 * Defines data columns that take their display format and editor settings from an edit-properties
 * object. The abstract base hides the inherited DisplayFormat from designers and serialization,
 * and it reads the format string from PropertiesEdit instead. Each concrete column exposes
 * PropertiesEdit cast to its editor's properties type and adds that property's name to the
 * design-time hidden list. The date column also implements IDateEditIDResolver: it lists the names
 * of the other date columns and maps one of those names to the editor id that the render helper
 * assigns to that column.
 */
namespace DevExpress.Web.ASPxTreeList {
	using System.Collections.Generic;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.ComponentModel;

	public abstract class TreeListEditDataColumn : TreeListDataColumn {
		protected TreeListEditDataColumn() { }
		protected TreeListEditDataColumn(string fieldName) : base(fieldName) { }
		protected TreeListEditDataColumn(string fieldName, string caption) : base(fieldName, caption) { }
		#region DisplayFormat
		[
		EditorBrowsable(EditorBrowsableState.Never),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public override string DisplayFormat  {
			get { return base.DisplayFormat; }
			set { base.DisplayFormat = value; }
		}
		/// <summary>
		/// The renderer's FormatValue uses this string for cell text, so the value stored in
		/// DisplayFormat has no effect on these columns.
		/// </summary>
		protected internal override string GetDisplayFormatString() {
			return PropertiesEdit.DisplayFormatString;
		}
		#endregion
	}

	public class TreeListTextColumn : TreeListEditDataColumn {
		#region Properties
		#region PropertiesTextEdit
		[
		NotifyParentProperty(true),
#pragma warning disable 0618
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
#pragma warning restore 0618
		DevExpressWebASPxTreeListLocalizedDescription("TreeListTextColumnPropertiesTextEdit"),
		Category("Behavior")]
		public TextBoxProperties PropertiesTextEdit {
			// The as cast gives null when PropertiesEdit holds some other properties type.
			get { return PropertiesEdit as TextBoxProperties; }
		}
		#endregion
		#endregion
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DevExpress.Web.Internal.DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(),
				new string[] { "PropertiesTextEdit" });
		}
	}

	public class TreeListDateTimeColumn : TreeListEditDataColumn, IDateEditIDResolver {
		#region Properties
		#region PropertiesDateEdit
		[
		NotifyParentProperty(true),
#pragma warning disable 0618
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
#pragma warning restore 0618
		DevExpressWebASPxTreeListLocalizedDescription("TreeListDateTimeColumnPropertiesDateEdit"),
		Category("Behavior")]
		public DateEditProperties PropertiesDateEdit {
			get { return PropertiesEdit as DateEditProperties; }
		}
		#endregion
		#endregion
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DevExpress.Web.Internal.DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(),
				new string[] { "PropertiesDateEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			// Creating DateEditProperties here means the PropertiesDateEdit cast finds the type it
			// expects.
			return new DateEditProperties(this);
		}
		#region IDateEditIDResolver Members
		string IDateEditIDResolver.GetDateEditIdByDataItemName(string dataItemName) {
			TreeListDateTimeColumn dataColumn = TreeList.Columns[dataItemName] as TreeListDateTimeColumn;
			// A name that does not resolve to a date column, or that resolves to this column
			// itself, gives an empty string.
			if(dataColumn == null || dataColumn == this) return "";
			// The id matches the one written on the edit-form input for that column.
			return TreeList.RenderHelper.GetEditorId(dataColumn);
		}
		string[] IDateEditIDResolver.GetPossibleDataItemNames() {
			List<string> possibleDateEdits = new List<string>();
			foreach(TreeListColumn c in TreeList.Columns) {
				if (c is TreeListDateTimeColumn && c != this) {
					// The name is chosen in order Name, FieldName, Caption: with an empty Name and
					// FieldName "Start" it is "Start".
					string dataItemName = c.Name != "" ? c.Name : ((TreeListDataColumn)c).FieldName != "" ? ((TreeListDataColumn)c).FieldName : c.Caption;
					// Date columns for which all three are empty are left out of the list.
					if(!string.IsNullOrEmpty(dataItemName)) {
						possibleDateEdits.Add(dataItemName);
					}
				}
			}
			return possibleDateEdits.ToArray();
		}
		#endregion
	}

	public class TreeListCheckColumn : TreeListEditDataColumn {
		#region Properties
		#region PropertiesCheckEdit
		[
		NotifyParentProperty(true),
#pragma warning disable 0618
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
#pragma warning restore 0618
		DevExpressWebASPxTreeListLocalizedDescription("TreeListCheckColumnPropertiesCheckEdit"),
		Category("Behavior")]
		public CheckBoxProperties PropertiesCheckEdit {
			get { return PropertiesEdit as CheckBoxProperties; }
		}
		#endregion
		#endregion
		protected override string[] GetDesignTimeHiddenPropertyNames() {
			return DevExpress.Web.Internal.DataUtils.MergeStringArrays(base.GetDesignTimeHiddenPropertyNames(),
				new string[] { "PropertiesCheckEdit" });
		}
		protected override EditPropertiesBase CreateEditProperties() {
			// Creating CheckBoxProperties here means the PropertiesCheckEdit cast finds the type
			// it expects.
			return new CheckBoxProperties(this);
		}
	}
}
