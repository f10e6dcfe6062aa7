/*
 * Encrypts and decrypts strings with AES and moves them to and from Base64 text. Both directions
 * build their key and IV from the same static Guid's 16-byte array. TryEncrypt and TryDecrypt wrap
 * the stream-based Encrypt and Decrypt cores and turn any exception into a false result with a
 * null output.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DBackup
{
    public static class AesEncryption
    {
        private static Guid Key = new Guid("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// An extension on string. Any failure is caught and turned into a false return, whether
        /// from a null or malformed Base64 input (Convert.FromBase64String throws) or from a wrong
        /// key or bad padding during decryption.
        /// </summary>
        public static bool TryDecrypt(this string encryptedValue, out string decryptedValue)
        {
            try
            {
                decryptedValue = Decrypt(Convert.FromBase64String(encryptedValue));
            }
            catch (Exception)
            {
                decryptedValue = null;
            }

            // Success is judged only by whether the output was set to a non-null string.
            return decryptedValue != null;
        }

        public static bool TryEncrypt(this string valueToEncrypt, out string encryptedValue)
        {
            try
            {
                // A null input still succeeds, because StreamWriter.Write ignores a null string,
                // so an empty string gets encrypted.
                encryptedValue = Convert.ToBase64String(Encrypt(valueToEncrypt));
            }
            catch (Exception)
            {
                encryptedValue = null;
            }

            return encryptedValue != null;
        }

        #region ENCRYPTION CORE

        public static string Decrypt(byte[] value)
        {
            using (var aes = Aes.Create())
            {
                // Guid.ToByteArray returns 16 bytes, so this is a 128-bit key, and the same length
                // fits the 16-byte AES block size for the IV.
                aes.Key = Key.ToByteArray();
                aes.IV = Key.ToByteArray();

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    using (var msDecrypt = new MemoryStream(value))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // The StreamReader uses its default encoding detection, which matches
                            // the UTF-8 text written by Encrypt's StreamWriter.
                            using (var srDecrypt = new StreamReader(csDecrypt))
                                return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        public static byte[] Encrypt(string value)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key.ToByteArray();
                aes.IV = Key.ToByteArray();

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer flushes it into the CryptoStream, and disposing
                            // the CryptoStream writes the final padded block. Both must happen
                            // before ToArray reads the bytes.
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(value);
                            }
                        }

                        // MemoryStream.ToArray still works after the CryptoStream has disposed the
                        // stream underneath it.
                        return msEncrypt.ToArray();
                    }
                }
            }
        }

        #endregion
    }
}
