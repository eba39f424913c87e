/*
 * Runs one sync pass. It reads settings through GetSysVal, selects active resources that have
 * stored import credentials and fewer failed logins than the limit, and hands each one to a
 * provider chosen by its CalendarImportType. One DataClassesDataContext serves the whole pass, and
 * SubmitChanges runs after each resource, so pending changes are saved before the next one starts.
 * An HTTP 401 counts as a failed login; LoginFailed increments the counter and, at the limit,
 * posts a notice through ConversationsAdd and resets the sync action.
 */
using log4net;
using Independentsoft;
using System.Net;
using System.Collections.Generic;
using System;
using System.Linq;
using static System.Net.WebRequestMethods;
using System.Xml.Serialization;
using Independentsoft.Exchange;

namespace ContactsSync
{
    public partial class Engine
    {
        public ILog Log = null;
        /// <summary>
        /// Throws before any resource is processed if the limit setting is not an integer;
        /// exceptions during one resource's sync are caught and printed instead.
        /// </summary>
        public void Run(string connectionString)
        {
            List<Ress> items = new List<Ress>();
            using (DataClassesDataContext conn = new DataClassesDataContext(connectionString))
            {

                // Both are set before the loop, so they are in place ahead of every Sync call in
                // this run.
                Provider.Exchange.ConnectionString = connectionString;
                Provider.Exchange.AdminServerUrl = conn.GetSysVal("878");
                int maxFailedLogin = int.Parse(conn.GetSysVal("877"));
                Console.Clear();

                // This filter runs in SQL: the ?? comparisons keep only rows whose import user and
                // password are both non-null and non-empty, and ToList runs the query once.
                items.AddRange(
                        conn.Resses.Where(x => (x.CalendarImportUser ?? string.Empty) != string.Empty && (x.CalendarImportPassword ?? string.Empty) != string.Empty).ToList()
                );

                // This second filter runs in memory on the loaded list. With a limit of 3, a
                // resource with 2 failed logins is kept and one with 3 is skipped.
                items = items.Where(x =>
                        x.RessAktiv == true
                        &&
                        x.CalendarImportFailedLoginAttemptCount < maxFailedLogin
                     ).ToList();

                foreach (var ress in items)
                {
                    // Checked before each resource; null counts as open, and break leaves the
                    // resources already handled with their changes saved.
                    if (conn.SystemIsClosed() == true)
                    {
                        break;
                    }
                    try
                    {
                        // .Value throws InvalidOperationException when the type is null; the
                        // general catch prints it, and the loop moves on to the next resource.
                        switch ((ProviderType)ress.CalendarImportType.Value)
                        {
                            case ProviderType.ExhangeProvider:
                                Provider.Exchange.Sync(ress);
                                break;
                            case ProviderType.GmailProvider:
                                //not yet implemented
                                break;
                        }
                    }
                    catch (WebException webEx)
                    {
                        Console.WriteLine(webEx.ToString());
                        if (webEx != null)
                        {
                            if (webEx.Response != null)
                            {
                                // Only a 401 counts as a failed login. Other web errors are only
                                // written to the console.
                                if (webEx.Status == WebExceptionStatus.ProtocolError)
                                {
                                    // ProtocolError means the server answered with an HTTP error
                                    // status, so the response can be read as an HttpWebResponse
                                    // with a StatusCode.
                                    HttpWebResponse res = (HttpWebResponse)webEx.Response;

                                    if (res != null)
                                    {
                                        if (res.StatusCode == HttpStatusCode.Unauthorized)
                                        {
                                            LoginFailed(ress, conn);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        // Runs whether the sync succeeded or threw, saving the incremented count
                        // and any other pending changes for this resource.
                        conn.SubmitChanges();
                    }
                }
            }


        }

        /// <summary>
        /// Called only for HTTP 401. With a limit of 3, a count of 2 becomes 3 and 3 &lt;= 3 holds,
        /// so the notice is posted; a count of 1 becomes 2 and nothing more happens. The limit is
        /// read again here rather than passed in from Run.
        /// </summary>
        private void LoginFailed(Ress ress, DataClassesDataContext conn)
        {
            ress.CalendarImportFailedLoginAttemptCount += 1;
            int max = int.Parse(conn.GetSysVal("877"));
            if (max <= ress.CalendarImportFailedLoginAttemptCount)
            {
                string message = @"Contact sync and Calendar import has been disabled for your account until you change username, password or server because of to many failed login attempts." + Environment.NewLine + Environment.NewLine +
                                "These settings can be changed from the my settings sidebar";
                int? refType = 7;
                int? refId = null;
                int? groupId = null;
                int? convId = null;
                bool isPrivate = true;
                bool isDraft = false;

                int? convComId = null;
                bool isAutoInserted = true;
                bool add2ConversationIfExists = false;
                bool authorShowInInbox = true;
                DateTime? createDate = null;
                DateTime? createDateUTC = null;
                string codeComment = "ContactSyncMaxFailedLoginAttempt";
                string _urlLink = string.Empty;
                string _urlText = string.Empty;
                _urlLink = "http://helpsite.example/help/";
                _urlText = "Help site about max failed login attempts";

                // Posts the notice as a private, auto-inserted conversation for the resource's
                // RessID with a link and link title attached; the values written back to the ref
                // variables are not used afterwards.
                conn.ConversationsAdd(
                                            ress.RessID,
                                            message,
                                            ref refType,
                                            ref refId,
                                            ref groupId,
                                            ref convId,
                                            isPrivate,
                                            isDraft,
                                            null,
                                            isAutoInserted,
                                            codeComment,
                                            add2ConversationIfExists,
                                            authorShowInInbox,
                                            ref convComId,
                                            createDate,
                                            createDateUTC,
                                            _urlLink,
                                            _urlText
                                        );
                // Saved with the new count by the SubmitChanges in Run's finally block.
                ress.CalendarImportSyncAction = 0;
            }
        }

    }
}
