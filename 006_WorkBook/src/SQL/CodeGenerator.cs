/*
 * Builds T-SQL that recreates a scanned constraint or index, choosing the statement form from the
 * constraint's runtime type. Every name goes through Quote, and every table is placed in the dbo
 * schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkBook.SQL.DatabaseScan;

namespace WorkBook.SQL
{
    /// <summary>
    /// Writes the T-SQL that recreates a scanned constraint or index.
    /// </summary>
    public static class CodeGenerator
    {
        /// <summary>
        /// Wraps a name in brackets and doubles each closing bracket so it cannot end the
        /// identifier early, e.g. a]b becomes [a]]b].
        /// </summary>
        public static string Quote(string name) { return "[" + name.Replace("]", "]]") + "]"; }

        static string List(IEnumerable<Column> cols) { return string.Join(", ", cols.Select(x => Quote(x.Name))); }

        public static string GeneratedConstraintScript(Constraint c)
        {
            string table = "[dbo]." + Quote(c.Table.Name), name = Quote(c.Name);
            // The order of the checks matters. A UniqueConstraint with NotIndex becomes an ALTER
            // TABLE ... UNIQUE. Any other UniqueConstraint becomes CREATE UNIQUE NONCLUSTERED
            // INDEX. Default values and check expressions are written verbatim, so they must
            // already be valid T-SQL.
            if (c is PrimaryKeyConstraint)
                return string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} PRIMARY KEY CLUSTERED ({2})", table, name, List(c.Columns));
            if (c is DefaultConstraint)
                return string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} DEFAULT {2} FOR {3}", table, name, ((DefaultConstraint)c).Value, List(c.Columns));
            if (c is CheckConstraint)
                return string.Format("ALTER TABLE {0} WITH NOCHECK ADD CONSTRAINT {1} CHECK {2}", table, name, c.Check);
            var unique = c as UniqueConstraint;
            if (unique != null && unique.NotIndex)
                return string.Format("ALTER TABLE {0} ADD CONSTRAINT {1} UNIQUE NONCLUSTERED ({2})", table, name, List(c.Columns));
            if (unique != null || c is NonClustredConstraint)
                return string.Format("CREATE {0}NONCLUSTERED INDEX {1} ON {2} ({3}){4}{5}", unique != null ? "UNIQUE " : "", name, table, List(c.Columns),
                    c.Includes.Count > 0 ? " INCLUDE (" + List(c.Includes) + ")" : "",
                    string.IsNullOrWhiteSpace(c.FilterDefinition) ? "" : " WHERE " + c.FilterDefinition);
            throw new NotSupportedException("Unknown constraint type: " + c.GetType().Name);
        }
    }
}
