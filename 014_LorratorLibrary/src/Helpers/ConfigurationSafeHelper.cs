/*
 * Encrypts text with Rijndael, using a key and IV derived from a password and the shared salt, and
 * applies this to an MQTT connection's user name and password. The output is Base64 of the
 * encrypted UTF-16 text, which ConfigurationUnsafeHelper reverses with the same password.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Lorrator.Library.MQTT;

namespace Lorrator.Library.Helpers
{
    public class ConfigurationSafeHelper
    {
        /// <summary>
        /// Closing the CryptoStream writes the final padded block, so ToArray has to come after
        /// Close.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        public static string Encrypt(string clearText, string Password)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, ConfigurationSaltHelper.Salt);
            // Takes 32 and then 16 bytes from one deriver, giving a 256-bit key and a 128-bit IV.
            // Decrypt derives them in the same order, which must match.
            return System.Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
        }

        public static void Encrypt(MQTTConnectionInformation info, string flipText)
        {
            // Acts only when an encrypt filename is set; otherwise User and Password stay as they
            // are and Encrypted is not touched.
            if(!string.IsNullOrEmpty(info.EncryptFilename))
            {
                info.User = Encrypt(info.User, flipText);
                info.Password = Encrypt(info.Password, flipText);
                info.Encrypted = true;
            }
        }
    }
}
