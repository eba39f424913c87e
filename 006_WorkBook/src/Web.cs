using System;
using System.Net;
using System.Net.Cache;
using log4net;
using System.IO;
using System.Threading;

namespace WorkBook
{
   public class Web
    {
        static ILog log = LogManager.GetLogger(typeof(Web));
        /// <summary>
        /// Download a file and handle all errors through exceptions
        /// </summary>
        /// <param name="from">Where to download from</param>
        /// <param name="to">Where to save the file</param>
        /// <returns>True if download was successful</returns>
       public static bool DownloadFile(string from, string to)
       {
           try
           {
               using (WebClient client = new WebClient())
               {
                   //We don't want to get a cached result. So set the cachepolicy.
                   client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                   try
                   {
                       // The existing target is removed first, so a failed download leaves no old
                       // copy behind.
                       if (File.Exists(to))
                           File.Delete(to);

                       client.DownloadFile(from, to);
                   }
                   catch (WebException wex)
                   {
                       //If there's an error not related to the file itself, rety once after 60 seconds
                       if (wex.Response is HttpWebResponse && ((HttpWebResponse)wex.Response).StatusCode != HttpStatusCode.NotFound)
                       {
                           log.Warn("Failed to download the file, will attempt again in 60 seconds", wex);
                           try
                           {
                               System.Threading.Thread.Sleep(TimeSpan.FromSeconds(60));
                               client.DownloadFile(from, to);
                               return true;
                           }
                           catch (Exception ex)
                           {
                               log.Error(ex);
                               return false;
                           }
                       }
                       else
                           throw;
                   }
               }
               return true; //Successful
           }
           catch (Exception e)
           {
               log.Error(e);
               return false;
           }
       }


       public static int GetMaxPatchNo(int buildNo)
       {
           try
           {
               // Returns the second dot-separated part of the first line, so 5.12.3 gives 12. Any
               // failure returns 0.
               using (WebClient client = new WebClient())
               using (StreamReader reader = new StreamReader(client.OpenRead(string.Format("http://update.frontend.example/{0}/frontend_version.txt", buildNo))))
                   return Convert.ToInt32(reader.ReadLine().Split('.')[1]);
           }
           catch
           {
               return 0; //Means that the system was not able to find the version number
           }
       }

       public static string GetWebSiteHtml(string url){
           using (WebClient wClient = new WebClient())
           {
               try
               {
                   // Any failure returns an empty string, which looks the same as an empty page.
                   using (StreamReader reader = new StreamReader(wClient.OpenRead(url)))
                       return reader.ReadToEnd();
               }
               catch
               {
                   return string.Empty;
               }
           }
       }
    }
}
