/*
 * A scanned user-defined type, holding only the shared object fields.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class UserDefinedType : DatabaseObject
    {
    }
}
