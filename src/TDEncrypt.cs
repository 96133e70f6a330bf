/*
 * Encrypts and decrypts strings with Rijndael under a key derived from a shared secret by
 * Rfc2898DeriveBytes, and exchanges the result as Base64. encryptString writes a 4-byte IV length,
 * then the IV, then the ciphertext. decryptString reads that header back with ReadByteArray before
 * decrypting the rest. Both methods build the salt the same way, so decryption needs the same
 * secret and the same salt source.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Text;

namespace PriroVel
{
    class TDEncrypt
    {
        public static String encryptString(string plainText, string sharedSecret)
        {
            string outStr = null;
            RijndaelManaged rm = null;

            // The salt is fixed per build, while RijndaelManaged generates a new IV for each
            // instance, so the same input gives a different output on each call.
            byte[] salt = Encoding.UTF8.GetBytes(Assembly.GetExecutingAssembly().GetType().GUID.ToString());
            try
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(sharedSecret, salt);
                rm = new RijndaelManaged();
                // KeySize defaults to 256 bits, so 32 bytes are drawn from the derivation.
                rm.Key = pdb.GetBytes(rm.KeySize / 8);

                using (ICryptoTransform encryptor = rm.CreateEncryptor(rm.Key, rm.IV))
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // prepend the IV
                        msEncrypt.Write(BitConverter.GetBytes(rm.IV.Length), 0, sizeof(int));
                        // Example layout with the default 16-byte IV: bytes 0-3 hold 16 as a
                        // BitConverter int, bytes 4-19 hold the IV, and the rest is ciphertext.
                        msEncrypt.Write(rm.IV, 0, rm.IV.Length);
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }
                        }
                        // ToArray is taken after the CryptoStream is disposed, which flushes the
                        // final padded block; ToArray still works on the closed MemoryStream.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (rm != null)
                    rm.Clear();
            }
            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Returns null instead of throwing on bad Base64, a short header, a wrong secret or
        /// corrupt padding; the exception message is logged.
        /// </summary>
        public static String decryptString(string base64Data, string sharedSecret)
        {
            RijndaelManaged rm = null;
            string outStr = null;

            byte[] salt = Encoding.UTF8.GetBytes(Assembly.GetExecutingAssembly().GetType().GUID.ToString());

            try
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(sharedSecret, salt);
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(base64Data)))
                {
                    rm = new RijndaelManaged();
                    rm.Key = pdb.GetBytes(rm.KeySize / 8);
                    // Consumes the length prefix and the IV, leaving the stream at the first
                    // ciphertext byte for the CryptoStream.
                    rm.IV = ReadByteArray(msDecrypt);
                    using (ICryptoTransform decryptor = rm.CreateDecryptor(rm.Key, rm.IV))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                outStr = srDecrypt.ReadToEnd();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TDLogging.log(ex.Message);
                outStr = null;
            }

            if (rm != null)
            {
                // Cleared das RijndaelManaged Object
                rm.Clear();
            }

            return outStr;
        }

        /// <summary>
        /// Reads a 4-byte length and then that many bytes. A short read of either throws, which
        /// decryptString turns into null.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }
    }
 }
