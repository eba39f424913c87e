// Stands in for System.Management (WMI), which Mono does not implement: the class
// Win32_NetworkConnection lists the network drive table that the stand-in `net use` command
// (stubs/Wmi/net) keeps in $NET_USE_TABLE (default ~/.net_use), one "LOCAL<TAB>REMOTE" line each;
// an empty LOCAL is a connection without a drive letter, whose LocalName is null as in WMI.
// Compiled into the 006 assembly.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObject : IDisposable
    {
        readonly Dictionary<string, object> properties;
        internal ManagementObject(Dictionary<string, object> properties) { this.properties = properties; }

        public object this[string propertyName]
        {
            get
            {
                object v;
                if (!properties.TryGetValue(propertyName, out v)) throw new ManagementException("Not found");
                return v;
            }
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementClass : IDisposable
    {
        readonly string path;

        public ManagementClass(string path) { this.path = path; }

        public static string NetUseTable
        {
            get
            {
                var file = Environment.GetEnvironmentVariable("NET_USE_TABLE");
                return string.IsNullOrEmpty(file) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".net_use") : file;
            }
        }

        public ManagementObjectCollection GetInstances()
        {
            if (!string.Equals(path, "Win32_NetworkConnection", StringComparison.OrdinalIgnoreCase)) throw new ManagementException("Invalid class");
            var rows = File.Exists(NetUseTable) ? File.ReadAllLines(NetUseTable) : new string[0];
            return new ManagementObjectCollection(rows.Select(l => l.Split('\t')).Where(p => p.Length == 2).Select(p => new ManagementObject(new Dictionary<string, object>
            {
                { "LocalName", p[0].Length == 0 ? null : p[0] }, { "RemotePath", p[1] }, { "RemoteName", p[1] }, { "Name", p[1] + " (" + p[0] + ")" }, { "ConnectionState", "Connected" },
            })).ToList());
        }

        public void Dispose() { }
    }
}
