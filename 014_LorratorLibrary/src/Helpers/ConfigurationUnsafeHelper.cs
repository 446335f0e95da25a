/*
 * Reverses ConfigurationSafeHelper: Base64 text is decoded, decrypted with Rijndael under a key
 * and IV derived from the password and shared salt, and read back as UTF-16.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Lorrator.Library.MQTT;

namespace Lorrator.Library.Helpers
{
    public class ConfigurationUnsafeHelper
    {
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            // Close writes the last block and strips the padding, so a wrong key can make it throw
            // a CryptographicException there.
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        public static string Decrypt(string cipherText, string Password)
        {
            // Throws FormatException if the text is not valid Base64.
            byte[] cipherBytes = System.Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, ConfigurationSaltHelper.Salt);
            byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        public static void Decrypt(MQTTConnectionInformation info, string flipText)
        {
            // Keyed on Encrypted rather than on the filename that Encrypt checks, and Encrypted is
            // left true afterwards.
            if (info.Encrypted)
            {
                info.User = Decrypt(info.User, flipText);
                info.Password = Decrypt(info.Password, flipText);
            }
        }
    }
}
