/*
 * A Constraint subtype whose only addition is a Value string.
 */
using System;

namespace WorkBook.SQL.DatabaseScan
{
    public class DefaultConstraint : Constraint
    {
        public String Value { get; set; }
    }
}
