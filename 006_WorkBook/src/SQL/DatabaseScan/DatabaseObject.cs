/*
 * Base for scanned database objects, carrying a name, id, dependency list, and a helper that reads
 * a short name from a DBML node.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace WorkBook.SQL.DatabaseScan
{
    public class DatabaseObject
    {
        public string Name { get; set; }
        public int ObjectId { get; set; }
        public int DependencyLevel { get; set; }
        public List<DatabaseObject> Dependancys { get; set; }

        public DatabaseObject()
        {
            Dependancys = new List<DatabaseObject>();
        }

        public static string GetNameFromDBML(XmlNode xmlNode)
        {
            if (xmlNode.Attributes["Name"] == null || string.IsNullOrEmpty(xmlNode.Attributes["Name"].Value))
            {
                return string.Empty;
            }

            var splittString = xmlNode.Attributes["Name"].Value.Split(new char[] { '.' });
            // Keeps the part after the last dot and writes it back into the node: "dbo.Customers"
            // becomes "Customers" in both the return value and the Name attribute. A missing or
            // empty attribute returns an empty string.
            return xmlNode.Attributes["Name"].Value = splittString[splittString.Length - 1];
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
