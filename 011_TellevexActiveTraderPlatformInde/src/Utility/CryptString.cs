/*
 * Protects a short string with a key derived from a name, turning it into one Base64 string and
 * back. Encrypt and Decrypt both build their cipher through CreateAes, so the same storage name
 * gives the same key; the random IV travels in front of the cipher text inside the Base64 data.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encrypts a value kept at rest (the remembered login ID in isolated storage). The key is
    /// derived from the storage name (PBKDF2), the value is encrypted with AES under a random IV,
    /// and IV and cipher text are written as one Base64 line.
    /// </summary>
    public static class CryptString
    {
        private const int KeySize = 32;
        private const int IvSize = 16;
        private const int Iterations = 10000;
        /// <summary>
        /// The salt is fixed, so a given storage name always derives the same key; changing the
        /// salt or Iterations makes previously stored values undecryptable.
        /// </summary>
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("CommonUI.CryptString");

        public static string Encrypt(string value, string storageName)
        {
            using (Aes aes = CreateAes(storageName))
            {
                // A new IV on each call makes two encryptions of the same value differ; it is
                // written first so Decrypt can read it back.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream writes the final padded block into output, which
                    // is why ToArray is read only after this using ends.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(value);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string value, string storageName)
        {
            byte[] data = Convert.FromBase64String(value);
            // Valid output is never this short: a 16-byte IV plus at least one 16-byte padded
            // block means an empty value still encrypts to 32 bytes.
            if (data.Length < IvSize)
            {
                throw new CryptographicException("The value is too short to hold an encrypted string.");
            }

            using (Aes aes = CreateAes(storageName))
            {
                byte[] iv = new byte[IvSize];
                Array.Copy(data, iv, IvSize);
                aes.IV = iv;
                // This stream reads the cipher text in place after the IV. A wrong storage name or
                // altered data usually fails at padding removal with a CryptographicException.
                using (var input = new MemoryStream(data, IvSize, data.Length - IvSize))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes(string storageName)
        {
            Aes aes = Aes.Create();
            // A null storage name is mapped to the empty string, so it derives the same key as an
            // empty name and does not throw here.
            using (var derive = new Rfc2898DeriveBytes(storageName ?? string.Empty, Salt, Iterations))
            {
                // 32 key bytes select AES-256.
                aes.Key = derive.GetBytes(KeySize);
            }
            return aes;
        }
    }
}
