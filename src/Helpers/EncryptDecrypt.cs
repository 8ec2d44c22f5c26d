/*
 * DecryptString reverses EncryptString: it takes the salt from the front of the decoded bytes,
 * derives the same key from the passphrase with DeriveKey, takes the IV that follows and decrypts
 * the rest. Both methods share DeriveKey, the iteration count and the 16-byte salt size, so
 * changing any of these stops stored text from being read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// AES-256 encryption of a string with a key derived from a passphrase (PBKDF2, random salt);
    /// the text is base64 of salt, IV and cipher text.
    /// </summary>
    public static class EncryptDecrypt
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        private static byte[] DeriveKey(string passphrase, byte[] salt)
        {
            using (var kdf = new Rfc2898DeriveBytes(passphrase, salt, Iterations, HashAlgorithmName.SHA256))
                return kdf.GetBytes(32);
        }

        public static string EncryptString(string plainText, string passphrase)
        {
            var salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(passphrase, salt);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream is closed before ms.ToArray so its last, padded block is
                    // written; reading the stream inside the using would lose that block.
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string DecryptString(string cipherText, string passphrase)
        {
            var all = Convert.FromBase64String(cipherText);
            var salt = new byte[SaltSize];
            Array.Copy(all, salt, SaltSize);
            using (var aes = Aes.Create())
            {
                // AES has 128-bit blocks, so the IV is 16 bytes and the cipher text starts at 16 +
                // 16 = 32; input shorter than that makes Array.Copy throw.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(all, SaltSize, iv, 0, iv.Length);
                aes.Key = DeriveKey(passphrase, salt);
                aes.IV = iv;
                int start = SaltSize + iv.Length;
                // With a wrong passphrase the padding check usually fails, and TransformFinalBlock
                // throws a CryptographicException instead of returning text.
                using (var dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, start, all.Length - start));
            }
        }
    }
}
