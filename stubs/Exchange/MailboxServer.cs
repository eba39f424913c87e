// Stands in for the mail server that part 007 syncs contacts into: HttpListener on 127.0.0.1, Basic auth
// against a users file ("user:password" a line; a wrong password answers 401), one contact store per
// mailbox saved as <store>/<user>.xml (extended properties kept verbatim), a change log behind SyncItems'
// state, and paging for FindItem. Start: Exchange.exe <port> <users file> <store folder>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Independentsoft.Exchange
{
    public class MailboxServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string usersFile, storeDir;

        public MailboxServer(int port, string usersFile, string storeDir)
        {
            this.usersFile = usersFile;
            this.storeDir = storeDir;
            Directory.CreateDirectory(storeDir);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            if (args.Length < 3) { Console.WriteLine("Exchange.exe <port> <users file> <store folder>"); return; }
            using (var server = new MailboxServer(int.Parse(args[0]), args[1], args[2]))
            {
                server.Start();
                Console.WriteLine($"Mailbox server on http://127.0.0.1:{args[0]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { var ctx = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Handle(ctx)); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { if (listener.IsListening) listener.Stop(); listener.Close(); }

        /// <summary>
        /// An operation ("DeleteItem", ...) that the server answers as busy (500 ErrorServerBusy), as a throttled server does;
        /// null for none.
        /// </summary>
        public string BusyOperation { get; set; }

        private string Authenticate(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            return File.ReadAllLines(usersFile).Contains(pair) ? pair.Substring(0, pair.IndexOf(':')) : null;
        }

        private void Handle(HttpListenerContext ctx)
        {
            XElement res;
            try
            {
                string user = Authenticate(ctx.Request.Headers["Authorization"]);
                if (user == null)
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"mailbox\"");
                    ctx.Response.Close();
                    return;
                }
                var req = XElement.Load(ctx.Request.InputStream);
                if ((string)req.Attribute("op") == BusyOperation) throw new InvalidOperationException("ErrorServerBusy");
                lock (this)
                {
                    string path = Path.Combine(storeDir, user + ".xml");
                    var box = File.Exists(path) ? XElement.Load(path) : new XElement("Mailbox", new XAttribute("seq", 0));
                    res = Execute(box, req, user);
                    if ((string)req.Attribute("op") != "FindItem" && (string)req.Attribute("op") != "GetItem") box.Save(path);
                }
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                res = new XElement("Error", ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(res.ToString(SaveOptions.DisableFormatting));
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        private static XElement Execute(XElement box, XElement req, string user)
        {
            var res = new XElement("R");
            var items = box.Elements("Item").ToList();
            Func<string, XElement> find = id => items.FirstOrDefault(i => (string)i.Attribute("id") == id) ?? throw new InvalidOperationException("ErrorItemNotFound: " + id);
            Func<long> next = () => { long seq = (long)box.Attribute("seq") + 1; box.SetAttributeValue("seq", seq); return seq; };
            Action<XElement> touch = i => { i.SetAttributeValue("seq", next()); i.SetAttributeValue("modified", DateTime.UtcNow.ToString("o")); i.SetAttributeValue("modifier", user); };
            switch ((string)req.Attribute("op"))
            {
                case "FindItem":
                    string exists = (string)req.Attribute("exists");
                    var view = items.Where(i => exists == null || i.Elements("X").Any(x => (string)x.Attribute("n") == exists)).ToList();
                    int offset = (int)req.Attribute("offset"), max = (int)req.Attribute("max");
                    int start = (string)req.Attribute("base") == "End" ? Math.Max(0, view.Count - offset - max) : offset;
                    var page = view.Skip(start).Take(max).ToList();
                    res.Add(new XAttribute("offset", start + page.Count), new XAttribute("total", view.Count), page.Select(i => Shape(i, req)));
                    break;
                case "SyncItems":
                    long since;
                    long.TryParse((string)req.Attribute("state"), NumberStyles.Integer, CultureInfo.InvariantCulture, out since);
                    // Every change since the given state comes back in one answer with no cap,
                    // whereas Exchange's sync hands out a bounded number of changes per call and
                    // says whether more remain. A missing or zero state lists all items and no
                    // deletions.
                    res.Add(new XAttribute("state", (long)box.Attribute("seq")),
                        box.Elements("Deleted").Where(d => since > 0 && (long)d.Attribute("seq") > since).Select(d => new XElement("Deleted", (string)d.Attribute("id"))),
                        items.Where(i => (long)i.Attribute("seq") > since).Select(i => Shape(i, req)));
                    break;
                case "CreateItem":
                    foreach (var i in req.Elements("Item"))
                    {
                        var item = new XElement(i);
                        item.SetAttributeValue("id", Guid.NewGuid().ToString("N"));
                        item.SetAttributeValue("created", DateTime.UtcNow.ToString("o"));
                        touch(item);
                        box.Add(item);
                        res.Add(new XElement("Id", (string)item.Attribute("id")));
                    }
                    break;
                case "DeleteItem":
                    foreach (var item in req.Elements("Id").Select(id => find(id.Value)).ToList())
                    {
                        item.Remove();
                        box.Add(new XElement("Deleted", new XAttribute("id", (string)item.Attribute("id")), new XAttribute("seq", next())));
                    }
                    break;
                case "UpdateItem":
                    // The conflict attribute is never read and items carry no change key, so every
                    // update simply overwrites. In Exchange, NeverOverwrite or AutoResolve can
                    // fail an update made from a stale item id.
                    var target = find((string)req.Attribute("id"));
                    foreach (var p in req.Elements().Where(e => e.Name == "F" || e.Name == "X"))
                    {
                        target.Elements(p.Name).Where(e => (string)e.Attribute("n") == (string)p.Attribute("n")).Remove();
                        if (!p.IsEmpty) target.Add(new XElement(p));
                    }
                    touch(target);
                    res.Add(new XElement("Id", (string)target.Attribute("id")));
                    break;
                case "GetItem":
                    res.Add(Shape(find((string)req.Attribute("id")), req));
                    break;
                default:
                    throw new NotSupportedException((string)req.Attribute("op"));
            }
            return res;
        }

        /// <summary>The item with only the requested properties (all when none are named).</summary>
        private static XElement Shape(XElement item, XElement req)
        {
            var names = req.Element("Props")?.Elements().Select(p => (string)p.Attribute("n")).ToList();
            var e = new XElement(item.Name, item.Attributes());
            e.Add(item.Elements().Where(p => names == null || names.Count == 0 || names.Contains((string)p.Attribute("n"))));
            return e;
        }
    }
}
