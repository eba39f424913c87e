/*
 * Compares two scanned databases by object name and writes a plain-text report. Each GetMissing
 * method returns the objects of `from` whose names do not occur in `to`, ordered by name.
 * CompareAndWriteResult runs all five and writes a header, totals for `from`, missing counts and
 * then the missing names. The queries are lazy LINQ, so every Count or ToList re-runs the filter
 * against the current collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace WorkBook.SQL.DatabaseScan
{
    public static class DatabaseCompare
    {
        public static IEnumerable<Table> GetMissingTables(Database from, Database to)
        {
            // Name matching is exact and case-sensitive: tables A, B, C against a target holding B
            // yield A then C. Because toTableNames is not materialized, each Contains walks
            // to.Tables again.
            var toTableNames = to.Tables.Select(x => x.Name);
            return from.Tables.Where(x => !toTableNames.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<Function> GetMissingFunctions(Database from, Database to)
        {
            var toFunctionNames = to.Functions.Select(x => x.Name);
            return from.Functions.Where(x => !toFunctionNames.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<View> GetMissingViews(Database from, Database to)
        {
            var toViewNames = to.Views.Select(x => x.Name);
            return from.Views.Where(x => !toViewNames.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<Trigger> GetMissingTriggers(Database from, Database to)
        {
            // Triggers are compared by trigger name alone, so a trigger of the same name on
            // another table counts as present.
            var toTriggerNames = to.GetAllTriggers().Select(x => x.Name);
            return from.GetAllTriggers().Where(x => !toTriggerNames.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static IEnumerable<UserDefinedType> GetMissingUserDefinedTypes(Database from, Database to)
        {
            var toUserDefinedTypeNames = to.UserDefinedTypes.Select(x => x.Name);
            return from.UserDefinedTypes.Where(x => !toUserDefinedTypeNames.Contains(x.Name)).OrderBy(x => x.Name);
        }

        public static void CompareAndWriteResult(Database from, Database to, Stream outputStream, TimeSpan? scanTime = null, List<string> extraLines = null)
        {
            var missingTables = GetMissingTables(from, to);
            var missingViews = GetMissingViews(from, to);
            var missingFunctions = GetMissingFunctions(from, to);
            var missingTriggers = GetMissingTriggers(from, to);
            var missingUserDefinedTypes = GetMissingUserDefinedTypes(from, to);

            // Disposing the StreamWriter also closes outputStream, so the caller cannot write to
            // it afterwards.
            using (var writer = new StreamWriter(outputStream))
            {
                // DateTime.Now is the local time the report is written, not when the scan ran.
                writer.WriteLine("Scan done at: {0}", DateTime.Now);

                if (scanTime.HasValue)
                    writer.WriteLine("Totalt scan time: {0}", scanTime.Value.ToString());

                // Only the source connection string is written; the report does not name the
                // target database.
                writer.WriteLine("Connection string: {0}", from.Connection.SqlConnectionString);
                
                if (extraLines != null)
                    extraLines.ForEach(x => writer.WriteLine(x));

                writer.WriteLine();
                writer.WriteLine("-----------------------> Summary");
                // Summary totals describe `from` only: 10 tables, 3 views, 5 functions, 2 triggers
                // and 1 type give Total objects: 21.
                writer.WriteLine("Total: {0} Tables", from.Tables.Count);
                writer.WriteLine("Total: {0} Views", from.Views.Count);
                writer.WriteLine("Total: {0} Functions", from.Functions.Count);
                writer.WriteLine("Total: {0} Triggers", from.GetAllTriggers().Count());
                writer.WriteLine("Total: {0} User defined types", from.UserDefinedTypes.Count);
                writer.WriteLine("Total objects: {0}", from.Tables.Count + from.Views.Count + from.Functions.Count + from.GetAllTriggers().Count() + from.UserDefinedTypes.Count);

                writer.WriteLine();
                writer.WriteLine("-----------------------> Missing");
                writer.WriteLine("Missing: {0} Tables", missingTables.Count());
                writer.WriteLine("Missing: {0} Views", missingViews.Count());
                writer.WriteLine("Missing: {0} Functions", missingFunctions.Count());
                writer.WriteLine("Missing: {0} Triggers", missingTriggers.Count());
                writer.WriteLine("Missing: {0} User defined types", missingUserDefinedTypes.Count());
                // Sums the five counts, so 2 missing tables and 1 missing view give 3.
                writer.WriteLine("Total missing: {0}", missingTables.Count() + missingViews.Count() + missingFunctions.Count() + missingTriggers.Count() + missingUserDefinedTypes.Count());

                writer.WriteLine();
                writer.WriteLine("-----------------------> Missing tables {0}: (Table name)", missingTables.Count());
                missingTables.ToList().ForEach(x => writer.WriteLine(x.Name));

                writer.WriteLine();
                writer.WriteLine("-----------------------> Missing views {0}: (View name)", missingViews.Count());
                missingViews.ToList().ForEach(x => writer.WriteLine(x.Name));

                writer.WriteLine();
                writer.WriteLine("-----------------------> Missing Functions {0}: (Function name, Type)", missingFunctions.Count());
                // Type is written exactly as stored on the Function.
                missingFunctions.ToList().ForEach(x => writer.WriteLine("{0} - {1}", x.Name, x.Type));

                writer.WriteLine();
                writer.WriteLine("-----------------------> Missing triggers {0}: (Trigger name, Table name)", missingTriggers.Count());
                // Every missing trigger needs ParentTable set, because its table name is written
                // next to the trigger name.
                missingTriggers.ToList().ForEach(x => writer.WriteLine("{0} - {1}", x.Name, x.ParentTable.Name));

                writer.WriteLine();
                writer.WriteLine("-----------------------> Missing user defined types {0}: (User defined types)", missingUserDefinedTypes.Count());
                missingUserDefinedTypes.ToList().ForEach(x => writer.WriteLine("{0}", x.Name));
            }
        }
    }
}
