/*
 * A scanned view, handled like a table, column loading included.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class View : Table
    {
        
    }
}
