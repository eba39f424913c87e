/*
 * A constraint type for primary keys, with no members of its own.
 */
namespace WorkBook.SQL.DatabaseScan
{
    public class PrimaryKeyConstraint : Constraint
    {   
    }
}
