/*
 * A Constraint subtype with no members of its own.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class NonClustredConstraint : Constraint
    {
    }
}
