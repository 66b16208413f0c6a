/*
 * Encrypts and decrypts data with one shared Triple DES cipher whose key is replaced on each call,
 * and adds separate DES helpers that take a caller's key and IV. Encrypt picks a fresh random key,
 * encrypts, and appends that key after the cipher text. Decrypt takes the last 16 bytes as the key
 * and decrypts the rest. The string overloads wrap these with UTF-8 and Base64 and turn any
 * failure into null.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Minolin.Core.SDK.Welnebex
{
    internal class TripleDESCrypto
    {
        /// <summary>
        /// ==> تولید رشته کلید سری تصادفی
        /// </summary>
        public static byte[] GenerateKey(int count = 8)
        {
            // RandomNumberGenerator.Fill uses the platform's cryptographic random source. The
            // count sets the length, and Encrypt passes in the cipher's current key length.
            byte[] prvGenerate = new byte[count];
            RandomNumberGenerator.Fill(prvGenerate);

            return prvGenerate;
        }
        static TripleDESCrypto tripleDESCrypto;
        /// <summary>
        /// The one cipher's key changes with each call, so one call at a time uses it.
        /// </summary>
        static readonly object prvLock = new object();
        readonly TripleDES prvTripleDESCrypto;

        /// <summary>
        /// This is built lazily by the first Encrypt or Decrypt under the lock. The key set here
        /// fixes the 16-byte length that later random keys copy.
        /// </summary>
        private TripleDESCrypto()
        {
            prvTripleDESCrypto = TripleDES.Create();
            prvTripleDESCrypto.Key = new byte[]
            {
                0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
                0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10,
            };
            // ECB with PKCS7 needs no IV, so the key that Encrypt appends is all Decrypt needs.
            // The output grows to the next multiple of 8 bytes.
            prvTripleDESCrypto.Mode = CipherMode.ECB;
            prvTripleDESCrypto.Padding = PaddingMode.PKCS7;
        }

        public static string Decrypt(string Data)
        {
            // Bad Base64 and a failed decryption both end as null rather than an exception.
            string? prvResult = null;
            try
            {
                byte[] prvData = Convert.FromBase64String(Data);
                byte[]? prvOut = Decrypt(prvData);
                if (prvOut != null)
                {
                    prvResult = Encoding.UTF8.GetString(prvOut);
                }
            }
            catch
            {
            }
            return prvResult;
        }

        public static string Encrypt(string Data)
        {
            string prvResult = null;
            try
            {
                byte[] prvData = Encoding.UTF8.GetBytes(Data);
                byte[] prvOut = Encrypt(prvData);
                if (prvOut != null)
                    prvResult = Convert.ToBase64String(prvOut);
            }
            catch
            {
            }
            return prvResult;
        }

        private static byte[]? Decrypt(byte[] Data)
        {
            lock (prvLock) try
            {
                if (tripleDESCrypto == null)
                {
                    tripleDESCrypto = new TripleDESCrypto();
                }
                // Assumes the layout Encrypt writes: the final 16 bytes are the key and everything
                // before them is the cipher text. For example, 24 input bytes give a 16-byte key
                // and one 8-byte block.
                tripleDESCrypto.prvTripleDESCrypto.Key =
                    Data.Reverse().Take(16).Reverse().ToArray();
                ICryptoTransform decrypt = tripleDESCrypto.prvTripleDESCrypto.CreateDecryptor();
                var targetData = Data.Take(Data.Length - 16).ToArray();
                var result = decrypt.TransformFinalBlock(targetData, 0, targetData.Length);
                return result;
            }
            catch { }
            return null;
        }

        public static byte[]? Encrypt(byte[] Data)
        {
            lock (prvLock) try
            {
                if (tripleDESCrypto == null)
                {
                    tripleDESCrypto = new TripleDESCrypto();
                }
                // A new key on every call means two encryptions of the same data differ.
                tripleDESCrypto.prvTripleDESCrypto.Key =
                    GenerateKey(tripleDESCrypto.prvTripleDESCrypto.Key?.Length ?? 8);
                ICryptoTransform encrypt = tripleDESCrypto.prvTripleDESCrypto.CreateEncryptor();
                var result = encrypt.TransformFinalBlock(Data, 0, Data.Length);
                // For example, 5 bytes of data pad to one 8-byte block, and with the 16-byte key
                // the output is 24 bytes.
                var output = new byte[result.Length + tripleDESCrypto.prvTripleDESCrypto.Key.Length];
                Array.ConstrainedCopy(result, 0,
                    output, 0, result.Length);
                Array.ConstrainedCopy(tripleDESCrypto.prvTripleDESCrypto.Key, 0,
                    output, result.Length, tripleDESCrypto.prvTripleDESCrypto.Key.Length);
                return output;
            }
            catch { return null; }
        }

        public static string? Encrypt<T>(T ob) where T : class
        {
            return null;
        }

        public static T? Decrypt<T>(string ob) where T : class
        {
            return null;
        }
        /// <summary>
        /// Uses plain DES with the caller's key and IV and the provider's default mode and padding.
        /// An empty or null value throws ArgumentNullException.
        /// </summary>
        public static byte[] Encrypt(string value, byte[] key, byte[] iv)
        {
            byte[]? encrypted = null;
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("The string which needs to be encrypted can not be null.");
            }
            using (DESCryptoServiceProvider _desx = new DESCryptoServiceProvider())
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, _desx.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                    {
                        // The writer encodes the text as UTF-8, and its disposal flushes the final
                        // padded block through the crypto stream. ToArray runs only after that,
                        // and MemoryStream still allows ToArray once closed.
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            sw.Write(value);
                        }
                    }
                    encrypted = ms.ToArray();
                }
            }
            return encrypted;
        }

        public static string Decrypt(byte[] value, byte[] key, byte[] iv)
        {
            string? Result = null;
            // Needs the key and IV used by the matching Encrypt, or decryption fails; a null or
            // empty array throws.
            if (value == null || value.Length == 0)
            {
                throw new ArgumentNullException("The string which needs to be decrypted can not be null.");
            }
            using (DESCryptoServiceProvider _desx = new DESCryptoServiceProvider())
            {
                using (MemoryStream ms = new MemoryStream(value))
                {
                    using (CryptoStream cs = new CryptoStream(ms, _desx.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cs))
                        {
                            Result = reader.ReadToEnd();
                        }
                    }
                }
            }

            return Result;
        }

    }
}
