/*
 * A Constraint subtype that adds a single NotIndex flag.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class UniqueConstraint : Constraint
    {
        public bool NotIndex { get; set; }
    }
}
