/*
 * Turns strings into Base64 AES ciphertext and back, using the key LoadKey supplies the first time
 * either method needs it. Each method shows any failure in a message box and returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace QuavaVex
{
    class EncryptionHelper
    {
        // A random 32-byte key made once for this user, kept in a file that DPAPI protects for
        // the user; each message gets its own random IV, stored in front of its ciphertext.
        private static readonly Lazy<byte[]> Key = new Lazy<byte[]>(LoadKey);

        /// <summary>
        /// The key lives under the user's LocalApplicationData, in QuavaVex\EncryptionHelper.key,
        /// and only the same Windows user can unprotect it. If the file is deleted, a new key is
        /// made, and strings encrypted under the old key no longer decrypt.
        /// </summary>
        private static byte[] LoadKey()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuavaVex", "EncryptionHelper.key");
            if (File.Exists(path))
                return ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
            byte[] key = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser));
            return key;
        }

        public static string Encrypt(string plainText)
        {
            try { 
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key.Value;
                aes.GenerateIV();

                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (StreamWriter sw = new StreamWriter(cs))
                {
                    sw.Write(plainText);
                    // Closing the writer flushes the CryptoStream and writes its final padded
                    // block; ms.ToArray still works on the closed stream. For example, "abc" pads
                    // to one 16-byte block, plus the 16-byte IV, which gives 32 bytes and 44
                    // Base64 characters.
                    sw.Close();
                    return Convert.ToBase64String(aes.IV.Concat(ms.ToArray()).ToArray());
                }
            }
            }catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        public static string Decrypt(string cipherText)
        {
            try { 
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key.Value;
                byte[] data = Convert.FromBase64String(cipherText);
                // The first 16 bytes are the IV that Encrypt placed in front. Invalid Base64 or
                // data shorter than 16 bytes throws and returns null, and so, usually as a padding
                // error, does a wrong key or altered ciphertext.
                aes.IV = data.Take(16).ToArray();

                using (MemoryStream ms = new MemoryStream(data, 16, data.Length - 16))
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

    }
}
