/*
 * Builds a temporary site folder, copies this program's assemblies into its bin folder and writes
 * a web.config that maps tree.aspx to TreePage. It then creates an ASP.NET host in a separate
 * application domain, prints the page, and sends two callback queries whose JSON fields it prints
 * one per line. The domain is unloaded at the end, and the folder is deleted in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Web.UI;
using DevExpress.Web.ASPxTreeList;

namespace TreeListExample
{
    // A page with a tree list of three columns and a few nodes.
    public class TreePage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var tree = new ASPxTreeList { ID = "tree" };
            tree.Columns.Add(new TreeListTextColumn { FieldName = "Name" });
            tree.Columns.Add(new TreeListSpinEditColumn { FieldName = "UnitCount" });
            tree.Columns.Add(new TreeListDateTimeColumn { FieldName = "OrderDate", DisplayFormat = "{0:yyyy-MM-dd}" });
            // Each tuple is key, parent key, name, unit count and day of month; roots have the
            // empty parent key, and children come after their parent, so FindNodeByKeyValue finds
            // the parent when they are appended.
            foreach (var (key, parent, name, count, day) in new[] { ("1", "", "Europe", 7, 3), ("11", "1", "Berlin", 4, 1), ("12", "1", "Lyon", 3, 2), ("2", "", "Asia", 5, 1), ("3", "", "Africa", 2, 2) })
            {
                var node = tree.AppendNode(key, tree.FindNodeByKeyValue(parent));
                node["Name"] = name;
                node["UnitCount"] = count;
                node["OrderDate"] = new DateTime(2024, 5, day);
            }
            Controls.Add(tree);
        }
    }

    // Runs inside the application domain of the page host.
    public class Host : MarshalByRefObject
    {
        public string Get(string page, string query)
        {
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
            return output.ToString();
        }
        public AppDomain Domain => AppDomain.CurrentDomain;
    }

    // Serves tree.aspx in-process, then sends it an expand and a sort callback and prints the results.
    public static class Program
    {
        public static void Main()
        {
            // The host loads its assemblies from bin/ under the site folder.
            var exeDir = AppDomain.CurrentDomain.BaseDirectory;
            var site = Path.Combine(Path.GetTempPath(), "treelist-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            try
            {
                foreach (var file in Directory.GetFiles(exeDir))
                    if (file.EndsWith(".dll") || file.EndsWith(".exe"))
                        File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
                // The handler type "TreeListExample.TreePage, TreeListExample" resolves only if
                // this program's assembly, the copy placed in bin, is named TreeListExample.
                File.WriteAllText(Path.Combine(site, "web.config"),
                    "<configuration><system.web><httpHandlers><add verb=\"*\" path=\"tree.aspx\" type=\"TreeListExample.TreePage, TreeListExample\"/></httpHandlers></system.web></configuration>");
                var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
                Console.WriteLine("== page ==");
                Console.WriteLine(host.Get("tree.aspx", ""));
                foreach (var callback in new[] { "EXPAND|1", "SORT|Name desc true" })
                {
                    Console.WriteLine("== callback " + callback + " ==");
                    // The page answers "<status>|<json>"; the JSON holds the markup and, for a partial update, the node and rows to replace.
                    var response = host.Get("tree.aspx", "__VIEWSTATE=&__CALLBACKID=tree&__CALLBACKPARAM=" + HttpUtility.UrlEncode(callback));
                    // Everything after the first '|' is parsed; if the response has no '|',
                    // IndexOf gives -1 and the whole text is parsed.
                    var result = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response.Substring(response.IndexOf('|') + 1));
                    foreach (var pair in result)
                        Console.WriteLine(pair.Key + ": " + pair.Value);
                }
                // The domain is unloaded before the finally block deletes its folder; an
                // IOException from the deletion is swallowed and leaves the folder behind.
                AppDomain.Unload(host.Domain);
            }
            finally
            {
                try { Directory.Delete(site, true); } catch (IOException) { }
            }
        }
    }
}
