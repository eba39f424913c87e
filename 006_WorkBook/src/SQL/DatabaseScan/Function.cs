/*
 * A scanned database function with its type text and its parameters, held as Column entries.
 */
using System;
using System.Collections.Generic;

namespace WorkBook.SQL.DatabaseScan
{
    public class Function : DatabaseObject
    {
        public string Type { get; set; }
        public List<Column> Paramters { get; set; }

        public Function()
            : base()
        {
            Paramters = new List<Column>();
        }
    }
}
