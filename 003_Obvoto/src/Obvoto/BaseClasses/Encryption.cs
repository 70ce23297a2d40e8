/*
 * Turns a string and a password into Base64 ciphertext and back. Both public methods derive a
 * 32-byte key and a 16-byte IV from the password and the shared salt, then hand raw bytes to a
 * private helper that runs a Rijndael transform through a CryptoStream. Any failure comes back as
 * an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Obvoto.BaseClasses
{
    public class Encryption
    {
        #region Public functions

        public static string EncryptString(string text, string key)
        {
            // Decryption must also use Encoding.Unicode. Example: "hello" gives 10 UTF-16 bytes,
            // padded to one 16-byte block, so the result is 24 Base64 characters.
            byte[] textBytes = Encoding.Unicode.GetBytes(text);
            PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(key, salt);
            // The key is read before the IV because successive GetBytes calls continue one derived
            // stream. Swapping the calls or sizes here or in DecryptString makes existing
            // ciphertext undecryptable.
            byte[] encryptedBytes = EncryptBytes(textBytes, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
            if (encryptedBytes != null)
                return Convert.ToBase64String(encryptedBytes);
            return "";
        }

        #endregion

        #region Private functions

        private static byte[] EncryptBytes(byte[] text, byte[] key, byte[] initVector)
        {
            byte[] resultBytes = null;
            try
            {
                MemoryStream ms = new MemoryStream();
                Rijndael aes = Rijndael.Create();
                aes.Key = key;
                aes.IV = initVector;
                CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(text, 0, text.Length);
                // Closing flushes the final padded block into the MemoryStream, so ms must not be
                // read before this.
                cs.Close();
                resultBytes = ms.ToArray();
            }
            catch { }
            return resultBytes;
        }

        public static string DecryptString(string text, string key)
        {
            // If the text is not valid Base64, this one-byte buffer is kept. One byte is not a
            // whole block, so decryption throws and an empty string is returned.
            byte[] content = new byte[1];
            try
            {
                content = Convert.FromBase64String(text);
            }
            catch { }
            PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(key, salt);
            byte[] decryptedBytes = DecryptBytes(content, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
            if (decryptedBytes != null)
                return Encoding.Unicode.GetString(decryptedBytes);
            return "";
        }

        private static byte[] DecryptBytes(byte[] text, byte[] key, byte[] initVector)
        {

            byte[] resultBytes = null;
            try
            {
                MemoryStream ms = new MemoryStream();
                Rijndael aes = Rijndael.Create();
                aes.Key = key;
                aes.IV = initVector;
                CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(text, 0, text.Length);
                cs.Close();
                resultBytes = ms.ToArray();
            }
            catch { }
            return resultBytes;
        }

        /// <summary>
        /// Both directions use this value, so changing it changes every derived key and IV.
        /// </summary>
        private static byte[] salt = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F };
        #endregion
    }
}
