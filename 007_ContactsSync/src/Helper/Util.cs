using System;
using System.Text;
using System.Security.Cryptography;
using Independentsoft.Exchange;

namespace ContactsSync.Helper
{
    public static class Util
    {
        public static PropertyName wbRessIdProp = new PropertyName("wbRessId", StandardPropertySet.Common, MapiPropertyType.Integer);
        public static PropertyName wbLastUpdated = new PropertyName("wbLastUpdated", StandardPropertySet.Common, MapiPropertyType.SystemTime);
 
        public static string DecryptString(this string message, string passphrase)
        {
            byte[] results;

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // Which is a valid length for the TripleDES encoder we use below
            UTF8Encoding utf8 = new UTF8Encoding();
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            byte[] tdesKey = hashProvider.ComputeHash(utf8.GetBytes(passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider tdesAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the decoder
            tdesAlgorithm.Key = tdesKey;
            tdesAlgorithm.Mode = CipherMode.ECB;
            tdesAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] bytesMessage;

            try
            {
                bytesMessage = Convert.FromBase64String(message);
            }
            catch (Exception)
            {
                tdesAlgorithm.Clear();
                hashProvider.Clear();
                return message;
            }

            // Step 5. Attempt to decrypt the string
            try
            {
                ICryptoTransform cTransform = tdesAlgorithm.CreateDecryptor();
                results = cTransform.TransformFinalBlock(bytesMessage, 0, bytesMessage.Length);
            }
            catch
            {
                return message;
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                tdesAlgorithm.Clear();
                hashProvider.Clear();
            }
            // Step 6. Return the decrypted string in UTF8 format
            return utf8.GetString(results);
        }


        public static int GetRessId(this Independentsoft.Exchange.Contact contact)
        {
            if (contact.ExtendedProperties[wbRessIdProp] == null) return 0;

            string ressId = contact.ExtendedProperties[wbRessIdProp].Value;

            int id = 0;
            int.TryParse(ressId, out id);
            return id;
        }
    }
}
