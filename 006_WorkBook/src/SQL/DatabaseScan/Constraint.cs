/*
 * Base for the constraint kinds. The constructor starts Columns and Includes as empty lists so
 * callers can add to them without null checks. ScriptConstraint hands the whole object to
 * CodeGenerator to build its script.
 */
using System;
using System.Collections.Generic;

namespace WorkBook.SQL.DatabaseScan
{
    public abstract class Constraint : DatabaseObject
    {
        public Constraint() {
            Columns = new List<Column>();
            Includes = new List<Column>();
        }

        public Table Table { get; set; }
        public List<Column> Columns { get; set; }
        public List<Column> Includes { get; set; }
        public string FilterDefinition { get; set; }

        public string Check { get; set; }

        public String ScriptConstraint()
        {
            return CodeGenerator.GeneratedConstraintScript(this);
        }
    }
}
