/*
 * Describes a column by its type text; IsString asks DatabaseHelper whether that type holds
 * strings, and recomputes this on every read.
 */
using System;

namespace WorkBook.SQL.DatabaseScan
{
    public class Column : DatabaseObject
    {
        public String DbType { get; set; }

        public bool IsString
        {
            get
            {
                return DatabaseHelper.IsStringColumn(DbType);
            }
        }
    }
}
