/*
 * Syncs one resource's Exchange contacts folder with resource rows from a SQL database through EWS
 * calls from the Independentsoft library. Sync is the entry point. It builds the service URL and
 * credentials, wipes the folder when the resource has no sync key, and deletes contacts whose
 * resource id has left the user's list or appears more than once. It then updates stale contacts
 * and queues missing ones for batched creation. ContactExist fills a shared cache: a full paged
 * load when alreadyLoadedContacts is false, otherwise an incremental SyncItems driven by
 * ContactSyncKey. The service, current resource and caches are static fields, so AddContact,
 * UpdateContact and ContactExist depend on Sync having set them first.
 */
using ContactsSync.Helper;
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace ContactsSync.Provider
{
    public static class Exchange
    {
        /// <summary>
        /// Created anew by each Sync call and used by every helper for that run.
        /// </summary>
        private static Service service;
        /// <summary>
        /// Pending new contacts per resource id, split into numbered batches of at most 300 that
        /// are sent by one CreateItem call each. Keys start at 1 and count up, so the 301st queued
        /// contact opens batch 2.
        /// </summary>
        private static Dictionary<int, Dictionary<int, ItemCollection>> usersContactsToCreate = new Dictionary<int, Dictionary<int, ItemCollection>>();
        /// <summary>
        /// Per resource id, the contacts found on the server plus new ones AddContact has built but
        /// not yet created. Entries survive between Sync calls for the same resource id.
        /// </summary>
        private static Dictionary<int, ItemCollection> usersExistingContacts = new Dictionary<int, ItemCollection>();
        /// <summary>
        /// False makes the next ContactExist clear the cache and reload the whole folder. True
        /// makes it run an incremental sync instead.
        /// </summary>
        private static bool alreadyLoadedContacts;

        public static string ConnectionString;
        private static Ress ress;
        /// <summary>
        /// Contacts the last incremental sync reported as changed on the server. Sync rewrites
        /// these from database data even when timestamps match.
        /// </summary>
        private static List<Contact> updatedItem;

        /// <summary>
        /// Used as the server when the resource has no URL of its own.
        /// </summary>
        public static string AdminServerUrl { get; set; }

        public static void Sync(Ress resource)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ress = resource;

            // The stored password goes through Util.DecryptString before it is placed in the
            // credential.
            NetworkCredential credential = new NetworkCredential(ress.CalendarImportUser, Util.DecryptString(ress.CalendarImportPassword, "DECRYPTION_KEY_PLACEHOLDER"));
            string serverUrl = ress.CalenderSyncServerURL ?? AdminServerUrl;
            if (string.IsNullOrEmpty(serverUrl))
                serverUrl = "https://outlook.office365.com/EWS/Exchange.asmx";
            // "https" also starts with "http", so both schemes pass unchanged.
            if (!serverUrl.StartsWith("http"))
                serverUrl = "https://" + serverUrl;
            if (!serverUrl.EndsWith("EWS/Exchange.asmx"))
                serverUrl = new Uri(new Uri(serverUrl), "EWS/Exchange.asmx").AbsoluteUri;
            service = new Service(serverUrl, credential);
            if (string.IsNullOrEmpty(service.Url))
                return;
            // Contacts are only requested after this point, so every request uses this server
            // version.
            service.RequestServerVersion = RequestServerVersion.Exchange2010SP2;

            updatedItem = new List<Contact>();

            // Creates the per-resource cache entries once; later runs for the same RessID reuse
            // them.
            if (!usersExistingContacts.ContainsKey(ress.RessID))
                usersExistingContacts.Add(ress.RessID, new ItemCollection());

            if (!usersContactsToCreate.ContainsKey(ress.RessID))
                usersContactsToCreate.Add(ress.RessID, new Dictionary<int, ItemCollection>());

            using (DataClassesDataContext db = new DataClassesDataContext(ConnectionString))
            {
                // No sync key means a full reset. Every contact carrying the ressId property is
                // read and deleted in one request, and the cache is emptied.
                if (string.IsNullOrEmpty(ress.ContactSyncKey))
                {
                    alreadyLoadedContacts = false;
                    Stopwatch sDeleteAll = new Stopwatch();
                    sDeleteAll.Start();
                    ContactExist(null);
                    if (usersExistingContacts[ress.RessID].Count > 0)
                    {
                        ItemIdCollection ids = new ItemIdCollection();
                        foreach (ItemId id in usersExistingContacts[ress.RessID].Cast<Contact>().Select(x => x.ItemId))
                        {
                            ids.Add(id);
                        }
                        service.DeleteItem(ids);
                        usersExistingContacts[ress.RessID].Clear();
                    }
                    sDeleteAll.Stop();
                    Console.WriteLine($@"{sDeleteAll.Elapsed} - Remove all");
                }

                // After a wipe the cache is empty, so the next ContactExist does a full load. A
                // cache kept from an earlier run leads to an incremental sync instead.
                alreadyLoadedContacts = (usersExistingContacts[ress.RessID].Count != 0);

                Stopwatch sdata = new Stopwatch();
                sdata.Start();
                // Resource ids that should appear as contacts for this resource; RessID is passed
                // for both parameters.
                var usersContactResourceId = db.GetUserResourceContactList(ress.RessID, ress.RessID).Select(x => x.ResourceId).ToList();
                sdata.Stop();
                Console.WriteLine($@"{sdata.Elapsed} - Get DB data");

                // Brings the cache up to date. On the incremental path this also fills updatedItem
                // and advances ContactSyncKey.
                ContactExist(null);
                Stopwatch sClearUp = new Stopwatch();
                sClearUp.Start();

                var tmpItemIdContainer = new ItemIdCollection();
                List<Contact> listItemToRemove = new List<Contact>();
                // A cached contact whose resource id is no longer in the list is deleted from the
                // server.
                foreach (Contact contact in usersExistingContacts[ress.RessID])
                {
                    if (!usersContactResourceId.Contains(contact.GetRessId()))
                        listItemToRemove.Add(contact);
                }
                // Deletes in chunks of 1000 ids per request. For example, 2500 contacts go as
                // 1000, 1000 and 500. elementsToTake is lazy, but Count() is evaluated as an
                // argument before RemoveRange changes the list, so it counts exactly the items
                // just queued.
                while (listItemToRemove.Any())
                {
                    IEnumerable<Contact> elementsToTake = listItemToRemove.Take(1000);
                    elementsToTake.ToList().ForEach(t =>
                    {
                        tmpItemIdContainer.Add(t.ItemId);
                    });
                    listItemToRemove.RemoveRange(0, elementsToTake.Count());
                    if (tmpItemIdContainer.Count > 0)
                        service.DeleteItem(tmpItemIdContainer);
                    tmpItemIdContainer.Clear();
                }

                List<Contact> duplicates;
                // Picks the contacts whose ressId appears more than once in the cache, at most 1000 a
                // request, and deletes all copies, not just the extras. The loop ends because each
                // pass removes what it picked from the cache; a failed delete puts them back and ends
                // the loop, so a later run tries again. Any resource that loses all its copies here
                // has no owner in the loop below, so AddContact recreates exactly one.
                while ((duplicates = usersExistingContacts[ress.RessID].Cast<Contact>().Where(x => usersExistingContacts[ress.RessID].Cast<Contact>().Count(y => y.GetRessId() == x.GetRessId()) > 1).Take(1000).ToList()).Count > 0)
                {
                    ItemIdCollection ids = new ItemIdCollection();
                    duplicates.ForEach(x =>
                    {
                        usersExistingContacts[ress.RessID].Remove(x);
                        ids.Add(x.ItemId);
                    }
                    );
                    try
                    {
                        service.DeleteItem(ids);
                    }
                    catch (Exception)
                    {
                        duplicates.ForEach(x => usersExistingContacts[ress.RessID].Add(x));
                        break;
                    }
                }
                sClearUp.Stop();
                Console.WriteLine($@"{sClearUp.Elapsed} - Clean up & duplicate");

                sdata.Start();
                // Loads every row and keeps only those whose ResourceId is in the user's list; the
                // filtering happens in memory.
                List<CalenderSyncResourceContactList> usersResources = new List<CalenderSyncResourceContactList>();
                foreach (CalenderSyncResourceContactList r in db.CalenderSyncResourceContactLists.ToList())
                {
                    if (usersContactResourceId.Contains(r.ResourceId))
                        usersResources.Add(r);
                }
                sdata.Stop();
                Console.WriteLine($@"{sdata.Elapsed} - Get DB data");

                var existingResource = usersExistingContacts[ress.RessID].Cast<Contact>().ToList();
                List<int> existingIds = existingResource.Select(x => x.GetRessId()).ToList();

                Stopwatch sAdd = new Stopwatch();
                sAdd.Start();
                foreach (CalenderSyncResourceContactList r in usersResources)
                {
                    // Takes the first cached contact for this resource; the duplicate pass above
                    // aims to leave at most one.
                    Contact owner = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => x.GetRessId() == r.ResourceId);
                    if (owner != null)
                    {
                        // Updates only when the database timestamp is newer than the contact's
                        // LastModifiedTime. UpdateContact still skips the write if the stored
                        // wbLastUpdated string matches.
                        if (r.ResourceLastUpdated > owner.LastModifiedTime)
                            UpdateContact(r, false);
                        // A contact edited on the server since the last sync key is forced back to
                        // the database values.
                        if (updatedItem.Any(x => x.GetRessId() == r.ResourceId))
                            UpdateContact(r, true);
                    }
                    else
                        AddContact(r);
                }
                // The cache is already loaded at this point, so this runs an incremental sync that
                // moves ContactSyncKey past the updates just made.
                ContactExist(null);

                // Each batch is created in one call. If the call throws, the batch is retried one
                // contact at a time and each failure is logged with its names.
                if (usersContactsToCreate[ress.RessID].Count > 0)
                {
                    foreach (KeyValuePair<int, ItemCollection> c in usersContactsToCreate[ress.RessID])
                    {
                        try
                        {
                            service.CreateItem(c.Value);
                        }
                        catch (Exception)
                        {
                            foreach (Contact con in c.Value)
                            {
                                try
                                {
                                    service.CreateItem(con);
                                } catch (Exception ex)
                                {
                                    Console.WriteLine(con.CompanyName);
                                    Console.WriteLine(con.DisplayName);
                                    Console.WriteLine(ex.ToString());
                                }
                            }
                        }
                    }

                    // The first ContactExist reloads the whole folder because the flag is reset.
                    // That replaces the locally built contacts, which have no ItemId, with server
                    // copies. The second call finds the flag set and runs an incremental sync that
                    // advances ContactSyncKey past the creations.
                    usersContactsToCreate[ress.RessID].Clear();
                    alreadyLoadedContacts = false;
                    ContactExist(null);
                    ContactExist(null);
                }
                sAdd.Stop();
                Console.WriteLine($@"{sAdd.Elapsed} - Add contacts");
            }

            sw.Stop();
            Console.WriteLine($@"{sw.Elapsed}");
        }

        /// <summary>
        /// Returns whether the cache holds a contact for the resource's id. Passing null always
        /// returns false and is used only to refresh the cache. The Exists filter restricts server
        /// reads to items that carry the ressId property.
        /// </summary>
        private static bool ContactExist(CalenderSyncResourceContactList resource)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                Independentsoft.Exchange.Exists exist = new Independentsoft.Exchange.Exists(Util.wbRessIdProp);

                // Only these properties are requested, so cached contacts hold ids, times and the
                // two custom properties rather than full contact data.
                PropertyPathCollection properties = new PropertyPathCollection();
                properties.Add(ItemPropertyPath.CreatedTime);
                properties.Add(ItemPropertyPath.LastModifiedTime);
                properties.Add(ItemPropertyPath.LastModifierName);
                properties.Add(Util.wbRessIdProp);
                properties.Add(Util.wbLastUpdated);

                if (!alreadyLoadedContacts)
                {
                    // The cache is cleared before the reload so that items deleted on the server
                    // drop out.
                    usersExistingContacts[ress.RessID].Clear();
                    alreadyLoadedContacts = true;
                    int offset = 0;
                    while (true)
                    {
                        // Reads pages of 100 items starting at offset.
                        IndexedPageView view = new IndexedPageView(offset, IndexBasePoint.Beginning, 100);

                        FindItemResponse items = service.FindItem(StandardFolder.Contacts, properties, exist, view);

                        for (int i = 0; i < items.Items.Count; i++)
                        {
                            //hint: you dont need to get the item, since you have all the information you need. You have your custom properties, display name, last modified date, and id
                            if (items.Items[i] is Contact)
                            {
                                Contact contact = (Contact)items.Items[i];
                                usersExistingContacts[ress.RessID].Add(contact);
                            }
                        }
                        // IndexedPagingOffset is where the next page starts. With 250 matching
                        // items the pages start at 0, 100 and 200. After the third page the offset
                        // is 250, which is not below 250, so the loop ends. An empty folder ends
                        // it on the first pass.
                        if (items.IndexedPagingOffset < items.TotalItemsInView)
                        {
                            offset = items.IndexedPagingOffset;
                        }
                        else
                        {
                            break;
                        }
                    };
                }
                else
                {
                    // Incremental path, taken only when called with null. It drops deleted items
                    // from the cache, queues updated contacts (not other items such as contact
                    // groups) for a forced update, and advances the sync key. When a resource is
                    // passed, the cache is only searched.
                    if (resource == null)
                    {
                        SyncItemsResponse responses = service.SyncItems(StandardFolder.Contacts, properties, ress.ContactSyncKey);

                        foreach (ItemId deletedItem in responses.DeletedItems)
                        {
                            Contact contact = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => x.ItemId != null && x.ItemId.Id == deletedItem.Id);
                            if (contact != null)
                                usersExistingContacts[ress.RessID].Remove(contact);
                        }

                        foreach (Contact c in responses.UpdatedItems.OfType<Contact>())
                        {
                            updatedItem.Add(c);
                        }

                        // Stored on the resource object so the next incremental call continues
                        // from this point.
                        ress.ContactSyncKey = responses.State;
                    }
                }

                if (resource != null)
                {
                    return usersExistingContacts[ress.RessID].Cast<Contact>().Any(x => x.GetRessId() == resource.ResourceId);
                }

                return false;

            }
            finally
            {
                // Runs on every exit, including exceptions, so the timing is always logged.
                sw.Stop();
                Console.WriteLine($@"{sw.Elapsed} - Contact exists");
            }
        }

        /// <summary>
        /// Does nothing if the cache already holds a contact for this resource id. The new contact
        /// goes into the cache at once, so a second database row with the same ResourceId in the
        /// same run is skipped, not queued twice.
        /// </summary>
        private static void AddContact(CalenderSyncResourceContactList resource)
        {
            if (ContactExist(resource))
                return;

            try
            {
                ExtendedProperty wbRessIdP = new ExtendedProperty(Util.wbRessIdProp, resource.ResourceId);
                // The timestamp is stored as its ToString form, and a null becomes
                // default(DateTime). UpdateContact compares against the same string form, so both
                // sides must format it the same way.
                ExtendedProperty wbLastUpdatedP = new ExtendedProperty(Util.wbLastUpdated, resource.ResourceLastUpdated.GetValueOrDefault().ToString());
                // A named integer property in the Common property set, written only on creation;
                // UpdateContact does not change it.
                PropertyName pName = new PropertyName("wbResourceTypeId", StandardPropertySet.Common, MapiPropertyType.Integer);
                ExtendedProperty wbResourceTypeIdP = new ExtendedProperty(pName, resource.ResourceTypeId);

                Contact basicContact = new Contact();
                basicContact.DisplayName = resource.ResourceName;
                basicContact.GivenName = resource.ResourceName;
                basicContact.JobTitle = resource.PostTitle;
                basicContact.FileAsMapping = FileAsMapping.LastCommaFirst;
                basicContact.CompanyName = resource.CompanyName;
                basicContact.Email1Address = resource.Email;
                basicContact.Email1DisplayName = basicContact.GivenName;
                basicContact.Email1Type = "SMTP";
                basicContact.HomePhone = resource.Telephone1;
                basicContact.HomePhone2 = resource.Telephone2;
                basicContact.MobilePhone = resource.MobilePhone;
                basicContact.BusinessPhone = resource.CompanyTelephone;
                basicContact.BusinessAddressStreet = resource.CompanyAddressLine1;
                basicContact.BusinessAddressPostalCode = resource.CompanyPostCode;
                basicContact.BusinessAddressCountry = resource.CompanyCountry;
                basicContact.BusinessHomePage = resource.WebAddress;
                basicContact.ExtendedProperties.Add(wbRessIdP);
                basicContact.ExtendedProperties.Add(wbLastUpdatedP);
                basicContact.ExtendedProperties.Add(wbResourceTypeIdP);
                usersExistingContacts[ress.RessID].Add(basicContact);

                // Starts batch 1 when the queue is empty. Otherwise it fills the last batch until
                // it holds 300, then opens the next key, Count + 1: with two batches present the
                // new key is 3.
                if (usersContactsToCreate[ress.RessID].Count == 0)
                {
                    ItemCollection items = new ItemCollection();
                    items.Add(basicContact);
                    usersContactsToCreate[ress.RessID].Add(1, items);
                }
                else
                {
                    KeyValuePair<int, ItemCollection> pair = usersContactsToCreate[ress.RessID].Last();
                    if (pair.Value.Count >= 300)
                    {
                        ItemCollection items = new ItemCollection();
                        items.Add(basicContact);
                        usersContactsToCreate[ress.RessID].Add(usersContactsToCreate[ress.RessID].Count + 1, items);
                    }
                    else
                        pair.Value.Add(basicContact);
                }
                Console.WriteLine($@"Added: {resource.ResourceName}");
            }
            catch (ServiceRequestException ex)
            {
                Console.WriteLine(@"Error: " + ex.Message);
                Console.WriteLine(@"Error: " + ex.XmlMessage);
            }
            catch (WebException ex)
            {
                Console.WriteLine(@"Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Acts only on a cached contact that has an ItemId. Contacts still queued for creation
        /// have none and are skipped.
        /// </summary>
        private static void UpdateContact(CalenderSyncResourceContactList resource, bool forceUpdate)
        {
            Contact owner = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => x.GetRessId() == resource.ResourceId);
            if (owner != null && owner.ItemId != null)
            {
                // Skips the write when the stored wbLastUpdated string equals the database value,
                // unless forceUpdate is set.
                if (owner.ExtendedProperties[Util.wbLastUpdated].Value == resource.ResourceLastUpdated.GetValueOrDefault().ToString() && forceUpdate == false)
                    return;
                // https://msdn.microsoft.com/en-us/library/office/dn789446(v=exchg.160).aspx
                // update guide

                try
                {
                    PropertyCollection properties = new PropertyCollection();
                    // Empty database strings are sent as null rather than as empty text.
                    Property pDisplayName = new Property(ItemPropertyPath.DisplayName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property pGivenName = new Property(ContactPropertyPath.GivenName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property pJobTitle = new Property(ContactPropertyPath.JobTitle, string.IsNullOrEmpty(resource.PostTitle) ? null : resource.PostTitle);
                    Property pCompanyName = new Property(ContactPropertyPath.CompanyName, string.IsNullOrEmpty(resource.CompanyName) ? null : resource.CompanyName);
                    Property pEmail1Address = new Property(ContactPropertyPath.Email1Address, string.IsNullOrEmpty(resource.Email) ? null : resource.Email);
                    Property pEmail1DisplayName = new Property(ContactPropertyPath.Email1DisplayName, string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    Property pHomePhone = new Property(ContactPropertyPath.HomePhone, string.IsNullOrEmpty(resource.Telephone1) ? null : resource.Telephone1);
                    Property pHomePhone2 = new Property(ContactPropertyPath.HomePhone2, string.IsNullOrEmpty(resource.Telephone2) ? null : resource.Telephone2);
                    Property pMobilePhone = new Property(ContactPropertyPath.MobilePhone, string.IsNullOrEmpty(resource.MobilePhone) ? null : resource.MobilePhone);
                    Property pBusinessPhone = new Property(ContactPropertyPath.BusinessPhone, string.IsNullOrEmpty(resource.CompanyTelephone) ? null : resource.CompanyTelephone);
                    Property pBusinessAddressStreet = new Property(ContactPropertyPath.BusinessAddressStreet, string.IsNullOrEmpty(resource.CompanyAddressLine1) ? null : resource.CompanyAddressLine1);
                    Property pBusinessAddressPostalCode = new Property(ContactPropertyPath.BusinessAddressPostalCode, string.IsNullOrEmpty(resource.CompanyPostCode) ? null : resource.CompanyPostCode);
                    Property pBusinessAddressCountry = new Property(ContactPropertyPath.BusinessAddressCountry, string.IsNullOrEmpty(resource.CompanyCountry) ? null : resource.CompanyCountry);
                    Property pBusinessHomePage = new Property(ContactPropertyPath.BusinessHomePage, string.IsNullOrEmpty(resource.WebAddress) ? null : resource.WebAddress);
                    ExtendedProperty wbLastUpdatedP = new ExtendedProperty(Util.wbLastUpdated, resource.ResourceLastUpdated.GetValueOrDefault().ToString());

                    properties.Add(pDisplayName);
                    properties.Add(pEmail1Address);
                    properties.Add(pGivenName);
                    properties.Add(pJobTitle);
                    properties.Add(pCompanyName);
                    properties.Add(pEmail1DisplayName);
                    properties.Add(pHomePhone);
                    properties.Add(pHomePhone2);
                    properties.Add(pMobilePhone);
                    properties.Add(pBusinessPhone);
                    properties.Add(pBusinessAddressStreet);
                    properties.Add(pBusinessAddressPostalCode);
                    properties.Add(pBusinessAddressCountry);
                    properties.Add(pBusinessHomePage);
                    properties.Add(wbLastUpdatedP);

                    int i = 0;
                    // Updates the cached copy's wbLastUpdated as well; i tracks each property's
                    // index so the collection can be written by position.
                    foreach (ExtendedProperty property in owner.ExtendedProperties)
                    {
                        if (((PropertyName)property.PropertyPath).Name == Util.wbLastUpdated.Name)
                        {
                            owner.ExtendedProperties[i].Value = resource.ResourceLastUpdated.GetValueOrDefault().ToString();
                        }
                        i++;
                    }

                    // AlwaysOverwrite lets the database values replace any newer server-side edit.
                    service.UpdateItem(owner.ItemId, properties, ConflictResolution.AlwaysOverwrite);
                    // Requests the same property set as ContactExist, so the refreshed copy has
                    // the same shape as other cached contacts.
                    PropertyPathCollection p = new PropertyPathCollection();
                    p.Add(ItemPropertyPath.CreatedTime);
                    p.Add(ItemPropertyPath.LastModifiedTime);
                    p.Add(ItemPropertyPath.LastModifierName);
                    p.Add(Util.wbRessIdProp);
                    p.Add(Util.wbLastUpdated);
                    // The cached copy is swapped for the server's version, so LastModifiedTime
                    // reflects this update. Without it, the next comparison against
                    // ResourceLastUpdated would use the old time. If the read fails, the old copy
                    // stays cached.
                    Contact refreshed = (Contact)service.GetItem(owner.ItemId, p);
                    usersExistingContacts[ress.RessID].Remove(owner);
                    usersExistingContacts[ress.RessID].Add(refreshed);
                    Console.WriteLine($@"Updated: {resource.ResourceName}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($@"Error: {ex.ToString()}");
                }
            }
        }

        /// <summary>
        /// Clamps a date to no earlier than 1900-01-01 00:00. For example, DateTime.MinValue
        /// returns 1900-01-01, while that exact date or any later one is returned unchanged.
        /// </summary>
        public static DateTime ToMinimumSQLServerDateTime(this DateTime date)
        {
            DateTime minDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (minDate > date)
                return minDate;

            return date;
        }
    }
}
