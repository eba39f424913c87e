// Stands in for the mailbox (Exchange web services) client library that part 007 imports: only the
// types and members the part calls. Service sends each call as XML over HTTP (HttpWebRequest, Basic
// auth) to MailboxServer; a wrong password comes back as a WebException with a 401 response.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Independentsoft.Exchange;

namespace Independentsoft
{
    /// <summary>XML form of items and properties shared by Service and MailboxServer.</summary>
    public static class Wire
    {
        public static XElement Prop(PropertyPath path, string value = null)
        {
            var name = path as PropertyName;
            var e = new XElement(name == null ? "F" : "X", new XAttribute("n", path.Name), value);
            if (name != null) { e.Add(new XAttribute("set", name.PropertySet), new XAttribute("t", name.Type)); }
            return e;
        }

        public static XElement FromItem(Item item)
        {
            var e = new XElement("Item", new XAttribute("type", item.GetType().Name));
            if (item.ItemId != null) e.Add(new XAttribute("id", item.ItemId.Id));
            foreach (var f in item.Fields.Where(x => x.Value != null)) e.Add(new XElement("F", new XAttribute("n", f.Key), f.Value));
            foreach (var x in item.ExtendedProperties) e.Add(Prop(x.PropertyPath, x.Value));
            return e;
        }

        public static Item ToItem(XElement e)
        {
            Item item = (string)e.Attribute("type") == "Contact" ? new Contact() : new Item();
            item.ItemId = new ItemId((string)e.Attribute("id"));
            item.CreatedTime = Time(e, "created");
            item.LastModifiedTime = Time(e, "modified");
            item.LastModifierName = (string)e.Attribute("modifier");
            foreach (var f in e.Elements("F")) item.Fields[(string)f.Attribute("n")] = f.Value;
            foreach (var x in e.Elements("X"))
                item.ExtendedProperties.Add(new ExtendedProperty(new PropertyName((string)x.Attribute("n"),
                    (StandardPropertySet)Enum.Parse(typeof(StandardPropertySet), (string)x.Attribute("set")),
                    (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), (string)x.Attribute("t"))), x.Value));
            return item;
        }

        static DateTime Time(XElement e, string name)
        {
            var a = (string)e.Attribute(name);
            return a == null ? DateTime.MinValue : DateTime.Parse(a, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
        }
    }
}

namespace Independentsoft.Exchange
{
    public enum RequestServerVersion { Exchange2007, Exchange2007SP1, Exchange2010, Exchange2010SP1, Exchange2010SP2, Exchange2013 }
    public enum StandardFolder { Contacts }
    public enum StandardPropertySet { Common, PublicStrings, Address }
    public enum MapiPropertyType { Integer, String, SystemTime, Boolean }
    public enum IndexBasePoint { Beginning, End }
    public enum FileAsMapping { None, LastCommaFirst, FirstSpaceLast, Company }
    public enum ConflictResolution { NeverOverwrite, AutoResolve, AlwaysOverwrite }

    public class PropertyPath
    {
        public PropertyPath(string name) { Name = name; }
        public string Name { get; }
    }

    public class PropertyName : PropertyPath
    {
        public PropertyName(string name, StandardPropertySet set, MapiPropertyType type) : base(name) { PropertySet = set; Type = type; }
        public StandardPropertySet PropertySet { get; }
        public MapiPropertyType Type { get; }
    }

    public static class ItemPropertyPath
    {
        public static readonly PropertyPath CreatedTime = new PropertyPath("CreatedTime"), LastModifiedTime = new PropertyPath("LastModifiedTime"),
            LastModifierName = new PropertyPath("LastModifierName"), DisplayName = new PropertyPath("DisplayName");
    }

    public static class ContactPropertyPath
    {
        public static readonly PropertyPath GivenName = new PropertyPath("GivenName"), JobTitle = new PropertyPath("JobTitle"),
            CompanyName = new PropertyPath("CompanyName"), Email1Address = new PropertyPath("Email1Address"),
            Email1DisplayName = new PropertyPath("Email1DisplayName"), HomePhone = new PropertyPath("HomePhone"),
            HomePhone2 = new PropertyPath("HomePhone2"), MobilePhone = new PropertyPath("MobilePhone"),
            BusinessPhone = new PropertyPath("BusinessPhone"), BusinessAddressStreet = new PropertyPath("BusinessAddressStreet"),
            BusinessAddressPostalCode = new PropertyPath("BusinessAddressPostalCode"),
            BusinessAddressCountry = new PropertyPath("BusinessAddressCountry"), BusinessHomePage = new PropertyPath("BusinessHomePage");
    }

    public class Property
    {
        public Property(PropertyPath path, string value) { PropertyPath = path; Value = value; }
        public PropertyPath PropertyPath { get; set; }
        public string Value { get; set; }
    }

    public class ExtendedProperty : Property
    {
        public ExtendedProperty(PropertyName name, string value) : base(name, value) { }
        public ExtendedProperty(PropertyName name, int value) : base(name, value.ToString(CultureInfo.InvariantCulture)) { }
    }

    public class ExtendedPropertyCollection : List<ExtendedProperty>
    {
        public ExtendedProperty this[PropertyName name] => Find(x => x.PropertyPath.Name == name.Name);
    }

    public class PropertyCollection : List<Property> { }
    public class PropertyPathCollection : List<PropertyPath> { }
    public class ItemIdCollection : List<ItemId> { }
    public class ItemCollection : List<Item> { }
    public class Response { public ItemId ItemId { get; set; } }
    public class ItemInfoResponse : Response { }
    public class ResponseCollection : List<Response> { }
    public class ItemInfoResponseCollection : List<ItemInfoResponse> { }

    public class ItemId
    {
        public ItemId(string id) { Id = id; }
        public string Id { get; set; }
    }

    public class Item
    {
        internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        protected string GetField([CallerMemberName] string name = null) { string value; return Fields.TryGetValue(name, out value) ? value : null; }
        protected void SetField(string value, [CallerMemberName] string name = null) { Fields[name] = value; }
        public ItemId ItemId { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public string LastModifierName { get; set; }
        public string DisplayName { get => GetField(); set => SetField(value); }
        public ExtendedPropertyCollection ExtendedProperties { get; } = new ExtendedPropertyCollection();
    }

    public class Contact : Item
    {
        public string GivenName { get => GetField(); set => SetField(value); }
        public string JobTitle { get => GetField(); set => SetField(value); }
        public string CompanyName { get => GetField(); set => SetField(value); }
        public string Email1Address { get => GetField(); set => SetField(value); }
        public string Email1DisplayName { get => GetField(); set => SetField(value); }
        public string Email1Type { get => GetField(); set => SetField(value); }
        public string HomePhone { get => GetField(); set => SetField(value); }
        public string HomePhone2 { get => GetField(); set => SetField(value); }
        public string MobilePhone { get => GetField(); set => SetField(value); }
        public string BusinessPhone { get => GetField(); set => SetField(value); }
        public string BusinessAddressStreet { get => GetField(); set => SetField(value); }
        public string BusinessAddressPostalCode { get => GetField(); set => SetField(value); }
        public string BusinessAddressCountry { get => GetField(); set => SetField(value); }
        public string BusinessHomePage { get => GetField(); set => SetField(value); }
        public FileAsMapping FileAsMapping
        {
            get { FileAsMapping m; return Enum.TryParse(GetField(), out m) ? m : FileAsMapping.None; }
            set { SetField(value.ToString()); }
        }
    }

    public abstract class Restriction { }

    public class Exists : Restriction
    {
        public Exists(PropertyPath path) { PropertyPath = path; }
        public PropertyPath PropertyPath { get; }
    }

    public class IndexedPageView
    {
        public IndexedPageView(int offset, IndexBasePoint basePoint, int maxEntriesReturned) { Offset = offset; BasePoint = basePoint; MaxEntriesReturned = maxEntriesReturned; }
        public int Offset { get; }
        public IndexBasePoint BasePoint { get; }
        public int MaxEntriesReturned { get; }
    }

    public class FindItemResponse
    {
        public IList<Item> Items { get; } = new List<Item>();
        public int IndexedPagingOffset { get; set; }
        public int TotalItemsInView { get; set; }
    }

    public class SyncItemsResponse
    {
        public IList<ItemId> DeletedItems { get; } = new List<ItemId>();
        public IList<Item> UpdatedItems { get; } = new List<Item>();
        public string State { get; set; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, string xmlMessage, Exception inner) : base(message, inner) { XmlMessage = xmlMessage; }
        public string XmlMessage { get; }
    }

    public class Service
    {
        private readonly NetworkCredential credential;

        public Service(string url, NetworkCredential credential) { Url = url; this.credential = credential; }

        public string Url { get; set; }
        public RequestServerVersion RequestServerVersion { get; set; }

        public FindItemResponse FindItem(StandardFolder folder, PropertyPathCollection properties, Restriction restriction, IndexedPageView view)
        {
            var req = Request("FindItem", folder, properties);
            req.Add(new XAttribute("offset", view.Offset), new XAttribute("max", view.MaxEntriesReturned), new XAttribute("base", view.BasePoint));
            // Only an Exists restriction is sent. Any other Restriction is silently dropped, so
            // the whole folder comes back, whereas the real service applies the filter.
            if (restriction is Exists e) req.Add(new XAttribute("exists", e.PropertyPath.Name));
            var res = Send(req);
            var r = new FindItemResponse { IndexedPagingOffset = (int)res.Attribute("offset"), TotalItemsInView = (int)res.Attribute("total") };
            foreach (var i in res.Elements("Item")) r.Items.Add(Wire.ToItem(i));
            return r;
        }

        public SyncItemsResponse SyncItems(StandardFolder folder, PropertyPathCollection properties, string syncState)
        {
            var req = Request("SyncItems", folder, properties);
            if (!string.IsNullOrEmpty(syncState)) req.Add(new XAttribute("state", syncState));
            var res = Send(req);
            var r = new SyncItemsResponse { State = (string)res.Attribute("state") };
            foreach (var d in res.Elements("Deleted")) r.DeletedItems.Add(new ItemId(d.Value));
            foreach (var i in res.Elements("Item")) r.UpdatedItems.Add(Wire.ToItem(i));
            return r;
        }

        public ItemInfoResponseCollection CreateItem(ItemCollection items)
        {
            var r = new ItemInfoResponseCollection();
            foreach (var id in Send(Request("CreateItem", null, null, items.Select(Wire.FromItem))).Elements("Id"))
                r.Add(new ItemInfoResponse { ItemId = new ItemId(id.Value) });
            return r;
        }

        public ItemId CreateItem(Item item) => CreateItem(new ItemCollection { item })[0].ItemId;

        public ResponseCollection DeleteItem(ItemIdCollection ids)
        {
            // In this stub one unknown id makes the server fail the whole call with
            // ServiceRequestException. Otherwise one Response is built per id without any per-item
            // result, whereas Exchange Web Services reports success or error for each item
            // separately.
            Send(Request("DeleteItem", null, null, ids.Select(x => new XElement("Id", x.Id))));
            var r = new ResponseCollection();
            r.AddRange(ids.Select(x => new Response { ItemId = x }));
            return r;
        }

        public ItemId UpdateItem(ItemId id, PropertyCollection properties, ConflictResolution conflictResolution)
        {
            var req = Request("UpdateItem", null, null, properties.Select(p => Wire.Prop(p.PropertyPath, p.Value)));
            req.Add(new XAttribute("id", id.Id), new XAttribute("conflict", conflictResolution));
            return new ItemId(Send(req).Element("Id").Value);
        }

        public Item GetItem(ItemId id, PropertyPathCollection properties)
        {
            var req = Request("GetItem", null, properties);
            req.Add(new XAttribute("id", id.Id));
            return Wire.ToItem(Send(req).Element("Item"));
        }

        private XElement Request(string op, StandardFolder? folder, PropertyPathCollection properties, IEnumerable<XElement> content = null)
        {
            // Requests go out in this private XML form rather than as the Exchange Web Services
            // SOAP the real client sends. RequestServerVersion rides along as an attribute, but
            // the server never reads it.
            var req = new XElement("R", new XAttribute("op", op), new XAttribute("version", RequestServerVersion), content);
            if (folder != null) req.Add(new XAttribute("folder", folder));
            if (properties != null) req.Add(new XElement("Props", properties.Select(p => Wire.Prop(p))));
            return req;
        }

        /// <summary>Posts the request; a 500 answer becomes ServiceRequestException, other HTTP errors stay WebException.</summary>
        private XElement Send(XElement request)
        {
            var web = (HttpWebRequest)WebRequest.Create(Url);
            web.Method = "POST";
            web.ContentType = "text/xml; charset=utf-8";
            web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
            byte[] body = Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting));
            using (var s = web.GetRequestStream()) s.Write(body, 0, body.Length);
            try
            {
                using (var res = web.GetResponse())
                using (var s = res.GetResponseStream())
                    return XElement.Load(s);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.InternalServerError)
            {
                string xml = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                throw new ServiceRequestException(XElement.Parse(xml).Value, xml, ex);
            }
        }
    }
}
