using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

// Serves Default.aspx through System.Web in-process and prints the page.
// Usage: RichEditExample.exe [query string], e.g. "spell=on&ruler=Hidden"
public class PageHost : MarshalByRefObject {
	public string Get(string page, string query) {
		StringWriter output = new StringWriter();
		HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
		return output.ToString();
	}
	public AppDomain Domain { get { return AppDomain.CurrentDomain; } }
}
static class Program {
	static int Main(string[] args) {
		string exeDir = AppDomain.CurrentDomain.BaseDirectory;
		string site = Path.Combine(Path.GetTempPath(), "richedit-example-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(site, "bin"));
		try {
			File.Copy(Path.Combine(exeDir, "Default.aspx"), Path.Combine(site, "Default.aspx"));
			foreach(string file in Directory.GetFiles(exeDir))
				if(file.EndsWith(".dll") || file.EndsWith(".exe"))
					File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
			PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", site);
			Console.WriteLine(host.Get("Default.aspx", args.Length > 0 ? args[0] : string.Empty));
			// unload the web domain before its folder goes, so it does not restart on the deletion
			AppDomain.Unload(host.Domain);
			return 0;
		}
		finally {
			try { Directory.Delete(site, true); } catch(IOException) { }
		}
	}
}
