/*
 * Looks up named options given at start, first among the command-line arguments and then, for a
 * ClickOnce network-deployed application, in the query string of the activation URL. Matching on
 * the command line ignores case and accepts the identifier alone or with a leading slash. Both
 * methods turn any exception into null or false instead of passing it on.
 */
using System;
using System.Collections.Specialized;

using System.Deployment.Application;
using System.Web;

namespace WorkBook
{
   public static class Startup
    {
       /// <summary>
       /// Returns the variable after the specified identifier
       /// </summary>
       /// <param name="identifier">The identifier for the variable, i.e. "/f" or "-f"</param>
       /// <returns>The value of the variable</returns>
       public static string GetVarFromArgs(string identifier){
           try
           {
               String[] args = System.Environment.GetCommandLineArgs();
               bool checkIdentifier = false;
               // The first element is the program path and is checked too. Example: for app.exe /f
               // data.txt and identifier f, the /f argument sets the flag, and data.txt is
               // returned on the next pass.
               foreach (string arg in args)
               {
                   if (checkIdentifier)
                   {
                       return arg;
                   }
                   else if (arg.Equals(identifier, StringComparison.InvariantCultureIgnoreCase))
                   {
                       checkIdentifier = true;
                   }
                   else if (arg.Equals("/" + identifier, StringComparison.InvariantCultureIgnoreCase))
                   {
                       checkIdentifier = true;
                   }
               }
               // An identifier that was never found, or that has no following argument, falls
               // through to here.
               NameValueCollection qscoll = new System.Collections.Specialized.NameValueCollection();
               // CurrentDeployment is only read when the application was network deployed;
               // otherwise null is returned.
               if (ApplicationDeployment.IsNetworkDeployed)
               {
                   String queryString = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                   qscoll = HttpUtility.ParseQueryString(queryString);
                   return qscoll[identifier];
               }
               else
               {
                   return null;
               }
           }
           catch
           {
               return null;
           }
       }

       /// <summary>
       /// Returns the variable after the specified identifier
       /// </summary>
       /// <param name="identifier">The identifier for the variable, i.e. "ftp" or "-ftp"</param>
       /// <returns>Existence of specified variable</returns>
       public static bool VarExistArgs(string identifier)
       {
           try
           {
               // This inner catch lets the query-string check still run if reading the arguments
               // fails.
               try
               {
                   String[] args = System.Environment.GetCommandLineArgs();
                   foreach (string arg in args)
                   {
                       if (arg.Equals(identifier, StringComparison.InvariantCultureIgnoreCase) || arg.Equals("/" + identifier, StringComparison.InvariantCultureIgnoreCase))
                       {
                           return true;
                       }
                   }
               }
               catch
               {

               }
               if (ApplicationDeployment.IsNetworkDeployed)
               {
                   NameValueCollection qscoll = new System.Collections.Specialized.NameValueCollection();
                   String queryString = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                   qscoll = HttpUtility.ParseQueryString(queryString);
                   // A key that is present in the activation query counts, whatever its value.
                   if (qscoll[identifier] != null)
                   {
                       return true;
                   }
               }
               return false;
           }
           catch
           {
               return false;
           }
       }
    }
}
