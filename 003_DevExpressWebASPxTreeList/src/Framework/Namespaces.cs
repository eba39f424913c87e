// The column files import these namespaces but use none of their types; a namespace must hold a type to be imported.
namespace DevExpress.Data.Filtering { class NamespacePlaceholder { } }
namespace DevExpress.Utils.Design { class NamespacePlaceholder { } }
