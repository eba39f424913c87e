/*
 * Holds a scanned table or view with its columns, triggers and constraints. Columns is filled
 * either from a DBML XML node or from INFORMATION_SCHEMA through a DatabaseHelper. The XML loader
 * appends new names to the existing list, while the SQL loader replaces the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace WorkBook.SQL.DatabaseScan
{
    public class Table : DatabaseObject
    {
        log4net.ILog log = log4net.LogManager.GetLogger(typeof(Table));
        public List<Column> Columns { get; set; }
        public List<Trigger> Triggers { get; set; }
        public List<Constraint> Constraints { get; set; }

        public Table()
            : base()
        {
            Columns = new List<Column>();
            Triggers = new List<Trigger>();
            Constraints = new List<Constraint>();
        }

        public virtual void LoadColumns(XmlNode xmlNode)
        {
            log.InfoFormat("Loading columns for: {0}", Name);
            // GetElementsByTagName searches all descendants, not just direct children, so nested
            // Column elements are included too.
            foreach (XmlNode columnNode in(xmlNode as XmlElement).GetElementsByTagName("Column"))
            {
                // GetNameFromDBML also rewrites the node's Name attribute to the short name, which
                // is why the Name read below already lacks any schema prefix.
                var colName = GetNameFromDBML(columnNode);
                if (string.IsNullOrEmpty(colName))
                   continue;

                if (columnNode.Attributes["DbType"] == null)
                {
                    // This is not a column!
                    continue;
                }

                // A name already in Columns, even from an earlier load, is skipped, so the list
                // holds each name once.
                if (Columns.SingleOrDefault(x => x.Name == colName) == null)
                {
                    // DbType keeps only the first space-separated token, so "NVarChar(50) NOT
                    // NULL" becomes "NVarChar(50)".
                    Columns.Add(new Column
                    {
                        Name = columnNode.Attributes["Name"].Value,
                        DbType = columnNode.Attributes["DbType"] != null ? columnNode.Attributes["DbType"].Value.Split(new char[] { ' ' }).First() : null
                    });
                }
            }
        }

        /// <summary>
        /// Replaces Columns with rows from INFORMATION_SCHEMA. DATA_TYPE has no length, so
        /// "nvarchar" here differs from "NVarChar(50)" read from DBML. When the name is a table or
        /// view of the dbo schema, only that one's columns are read.
        /// </summary>
        public virtual void LoadColumns(DatabaseHelper sqlConn)
        {
            log.InfoFormat("Loading columns for: {0}", Name);
            // Clearing first makes a repeated load replace the list instead of adding to it.
            Columns.Clear();
            using (var cmd = sqlConn.CreateSQLCommand())
            {
                // If no dbo table or view has this name, rows from every schema with that name are
                // read together.
                cmd.CommandText = @"SELECT COLUMN_NAME, DATA_TYPE FROM INFORMATION_SCHEMA.Columns where TABLE_NAME = @table
                    AND (TABLE_SCHEMA = 'dbo'
                    OR NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.Columns WHERE TABLE_NAME = @table AND TABLE_SCHEMA = 'dbo'))";
                cmd.Parameters.AddWithValue("@table", Name);
                using (var rd = cmd.ExecuteReader())
                {
                    // Rows arrive in server order, since the query has no ORDER BY.
                    while (rd.Read())
                    {
                        Columns.Add(new Column {
                            Name = rd.GetString(0),
                            DbType = rd.GetString(1)
                        });
                    }
                }
            }
        }
    }
}
