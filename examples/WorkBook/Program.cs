/*
 * Registers four named parameters with their types and defaults, prints help and exits on /help or
 * /?, and otherwise reads them from the command line. Without a site value it builds a small
 * sample site in the temp folder. It then runs both web.config updates between SetAppOnline(false)
 * and SetAppOnline(true), zips the folder and, when a title is given, hides that window.
 */
using System;
using System.IO;
using WorkBook;
using WorkBook.CommandLine;
using WorkBook.Update;

// Calls the 006 library as its admin tool would: parse parameters, update a site's web.config,
// zip it, take the site offline and online, and optionally hide a window by title.
class Program
{
    static int Main()
    {
        var parameters = new ParameterHelper();
        parameters.AddParamter("site", "Folder of the web site to update", typeof(string));
        parameters.AddParamter("cs", "SQL Server connection string for the site", typeof(string), "Data Source=127.0.0.1;Initial Catalog=WorkBook;Integrated Security=True");
        parameters.AddParamter("ssl", "Use Web_With_SSL.config when present", typeof(bool), false);
        parameters.AddParamter("hide", "Title of a window to hide", typeof(string));
        if (Startup.VarExistArgs("/help") || Startup.VarExistArgs("/?")) { parameters.PrintConsoleHelpText(); return 0; }
        parameters.ReadArgsFromProgram();

        string site = parameters.GetParamter<string>("site");
        if (site == null)
        {
            site = Path.Combine(Path.GetTempPath(), "WorkBookExampleSite");
            Directory.CreateDirectory(site);
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration><connectionStrings><add name=\"WorkBook\" connectionString=\"\" /></connectionStrings><system.web><compilation /></system.web></configuration>");
            File.WriteAllText(Path.Combine(site, "app_online.htm"), "Down for update");
        }

        // Both keys start as null and are filled by UpdateWebConfigs through ref; only the first 8
        // characters of the decryption key are printed.
        string decryptionKey = null, validationKey = null;
        FileHandling.SetAppOnline(false, site);
        WebSiteCommon.UpdateWebConfigs(site, parameters.GetParamter<string>("cs"), parameters.GetParamter<bool>("ssl"), ref decryptionKey, ref validationKey);
        WebSiteCommon.UpdateWebConfigAfterCopy(site);
        FileHandling.SetAppOnline(true, site);
        Console.WriteLine("Updated {0} (machine key {1}...)", Path.Combine(site, "web.config"), decryptionKey.Substring(0, 8));

        // Trailing separators are trimmed so the archive sits beside the folder, as C:\Sites\A\
        // gives C:\Sites\A.zip, and an old archive is deleted first; for CreateZip, true recurses
        // into subfolders and the null filter takes every file.
        string zip = site.TrimEnd('/', '\\') + ".zip";
        if (File.Exists(zip)) File.Delete(zip);
        new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(zip, site, true, null);
        Console.WriteLine("Zipped to {0}", zip);

        string title = parameters.GetParamter<string>("hide");
        if (title != null) { WindowHandling.SetWindowVisibility(false, title); Console.WriteLine("Hid window '{0}'", title); }
        return 0;
    }
}
