/*
 * Adds nothing to Constraint; it only gives this kind of constraint its own type.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class CheckConstraint : Constraint
    {
    }
}
