/*
 * Declares the enumerations for sort order, edit caption placement, command button kind and edit
 * mode; in each, the first member has value 0 and is the default.
 */
namespace DevExpress.Data {
	public enum ColumnSortOrder { None, Ascending, Descending }
}
namespace DevExpress.Web.ASPxTreeList {
	public enum TreeListColumnEditCaptionLocation { None, Near, Top }
	public enum TreeListCommandColumnButtonType { Edit, New, Delete, Update, Cancel, Custom }
	public enum TreeListEditMode { Inline, EditForm, PopupEditForm }
}
