/*
 * A scanned trigger that points back to the table it belongs to.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class Trigger : DatabaseObject
    {
        public Table ParentTable { get; set; }
    }
}
