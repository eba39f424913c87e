/*
 * Edits the web.config files of a deployed site in place. Each method loads the file as an
 * XmlDocument, creates any elements it needs that are missing, and saves the file back.
 * UpdateWebConfigs walks every web.config under a folder and writes the connection string and the
 * machine key into each one. The two keys are generated once when empty and handed back through
 * ref, so all configs share them and the caller can reuse them on the next run.
 * UpdateWebConfigAfterCopy points ASP.NET compilation at a per-site folder under the Windows Temp
 * directory, and SetClientSSLForReverseProxy turns on the ConfiguredForHTTPS app setting.
 */
namespace WorkBook.Update
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;

    using System.Security.Cryptography;
    using System.Xml;
    using System.Data.SqlClient;
    public static class WebSiteCommon
    {
        public static void UpdateWebConfigs(string folderPath, string connectionString, bool useSSL, ref string decryptionKey, ref string validationKey)
        {
            // 24 random bytes become a 48-character hex decryption key, and 64 bytes become a
            // 128-character validation key.
            if (string.IsNullOrEmpty(decryptionKey)) decryptionKey = CreateKey(24);
            if (string.IsNullOrEmpty(validationKey)) validationKey = CreateKey(64);

            foreach (string fileName in Directory.EnumerateFiles(folderPath, "web.config", SearchOption.AllDirectories))
            {
                // This call must come first. SetConnectionString may read Web_With_SSL.config and
                // always saves to web.config, and SetMachineKey then loads that saved file. In the
                // reverse order, the SSL template would overwrite the machine key.
                SetConnectionString(Path.GetDirectoryName(fileName), connectionString, useSSL);
                SetMachineKey(fileName, decryptionKey, validationKey);
            }
        }

        public static void UpdateWebConfigAfterCopy(string folderPath)
        {
            foreach (string fileName in Directory.EnumerateFiles(folderPath, "web.config", SearchOption.AllDirectories))
            {
                // The root folder is passed along so that each config's temp folder can mirror its
                // path relative to the site root.
                SetAndClearTemporaryFolder(folderPath, fileName);
            }
        }

        public static void SetClientSSLForReverseProxy(string folderPath)
        {
            string filename = Path.Combine(folderPath, "web.config");
            if (File.Exists(filename))
            {
                XmlDocument _doc = new XmlDocument();
                _doc.Load(filename);
                if (_doc["configuration"] == null)
                    _doc.AppendChild(_doc.CreateElement("configuration"));

                if (_doc["configuration"]["appSettings"] == null) _doc["configuration"].AppendChild(_doc.CreateElement("appSettings"));

                // SingleOrDefault throws if more than one add element carries this key.
                XmlElement ele = _doc["configuration"]["appSettings"].ChildNodes.OfType<XmlElement>().SingleOrDefault(x => x.GetAttribute("key") == "ConfiguredForHTTPS");
                if (ele != null)
                {
                    ele.Attributes["value"].Value = "true";
                }
                else
                {
                    XmlNode node = _doc["configuration"]["appSettings"].AppendChild(_doc.CreateElement("add"));
                    node.Attributes.Append(_doc.CreateAttribute("key")).Value = "ConfiguredForHTTPS";
                    // A new entry receives bool.TrueString, while an existing entry's value
                    // attribute is set to the string "true".
                    node.Attributes.Append(_doc.CreateAttribute("value")).Value = bool.TrueString;
                }
                
                _doc.Save(filename);
            }
            else
            {
                throw new Exception("Could not find web.config.");
            }
        }

        public static void SetConnectionString(string folderName, string sqlConnectionString, bool useSSL)
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(sqlConnectionString);
            XmlDocument doc = new XmlDocument();
            // When SSL is requested and the site ships Web_With_SSL.config, that file is the
            // source. The result is still saved as web.config, so the template replaces
            // web.config's content and is itself left unchanged.
            string filename = useSSL && File.Exists(Path.Combine(folderName, @"Web_With_SSL.config")) ? @"Web_With_SSL.config" : @"web.config";
            if (File.Exists(Path.Combine(folderName, filename)))
            {
                doc.Load(Path.Combine(folderName, filename));
                // Without a connectionStrings section, the loaded file is saved to web.config with
                // no changes.
                if (doc["configuration"] != null && doc["configuration"]["connectionStrings"] != null)
                {
                    foreach (XmlNode node in doc["configuration"]["connectionStrings"].ChildNodes)
                    {
                        if (node is XmlElement)
                        {
                            if (node.Attributes["connectionString"] != null)
                            {
                                // Every entry receives the same string, in the form the builder
                                // produces from the input.
                                node.Attributes["connectionString"].Value = csb.ConnectionString;
                            }
                        }
                    }
                }

                doc.Save(Path.Combine(folderName, "web.config"));
            }
            else
            {
                throw new Exception("Could not find web.config.");
            }
        }

        public static void SetMachineKey(string fileName, string decryptionKey, string validationKey)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            if (doc["configuration"] == null) doc.AppendChild(doc.CreateElement("configuration"));
            if (doc["configuration"]["system.web"] == null) doc["configuration"].AppendChild(doc.CreateElement("system.web"));

            XmlNode node = doc["configuration"]["system.web"]["machineKey"];
            if (node == null)
            {
                node = doc["configuration"]["system.web"].AppendChild(doc.CreateElement("machineKey"));
            }
            // XmlAttributeCollection.Append removes any existing attribute of the same name, so
            // earlier keys are replaced rather than duplicated.
            node.Attributes.Append(doc.CreateAttribute("decryptionKey")).Value = decryptionKey;
            node.Attributes.Append(doc.CreateAttribute("validationKey")).Value = validationKey;

            doc.Save(fileName);
        }

        public static void SetAndClearTemporaryFolder(string rootFolderName, string webConfigPath)
        {
            // For a root of C:\Sites\Book, the site temp root becomes <Windows>\Temp\WBATF\Book.
            string siteTempRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Temp", "WBATF", Path.GetFileName(rootFolderName));
            // For C:\Sites\Book\api\web.config, the directory minus the full root length leaves
            // "\api", which is trimmed to "api". The temp path then becomes ...\WBATF\Book\api.
            string relativePath = Path.GetDirectoryName(webConfigPath).Substring(Path.GetFullPath(rootFolderName).Length).Trim(new char[] { '\\', '/' });
            string tempPath = Path.Combine(siteTempRoot, relativePath);

            // An empty relative path means this is the root's own web.config, so the whole site
            // temp tree is cleared before it is recreated.
            if (relativePath.Length == 0)
            {
                FileHandling.DeleteDirectoryWithContend(siteTempRoot);
            }

            Directory.CreateDirectory(tempPath);

            XmlDocument webConfigMod = new XmlDocument();

            webConfigMod.Load(webConfigPath);
            
            // tempDirectory is set only when a compilation element already exists; otherwise the
            // file is saved without changes.
            if (webConfigMod["configuration"] != null && webConfigMod["configuration"]["system.web"] != null && webConfigMod["configuration"]["system.web"]["compilation"] != null)
            {
                webConfigMod["configuration"]["system.web"]["compilation"].Attributes.Append(webConfigMod.CreateAttribute("tempDirectory")).Value = tempPath;
            }             

            webConfigMod.Save(webConfigPath);
        }

        private static string CreateKey(int numBytes)
        {
            // Keys come from the cryptographic random generator, and the hex string is twice as
            // long as the byte count.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buff = new byte[numBytes];
                rng.GetBytes(buff);
                return BytesToHexString(buff);
            }
        }

        private static string BytesToHexString(byte[] bytes)
        {
            StringBuilder hexString = new StringBuilder(64);
            for (int counter = 0; counter < bytes.Length; counter++)
            {
                // X2 writes two uppercase hex digits per byte, so 10 becomes "0A". The builder's
                // starting capacity of 64 grows as needed.
                hexString.Append(String.Format("{0:X2}", bytes[counter]));
            }
            return hexString.ToString();
        }
    }
}
