using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Base;

namespace Zalsabex
{
    /// <summary>
    /// Encrypts the account data, credentials and keys the broker keeps on disk and in the
    /// registry, so they are not stored as plain text. AES-128 with a key and IV taken from this
    /// machine's id: what one machine wrote only that machine reads back. The same input always
    /// gives the same output, so an encoded image key stays the same between requests.
    /// Decrypting data that was not written here throws, and callers treat that as no data.
    /// </summary>
    public static class EncryptedAccountHelper
    {
        static readonly Lazy<(byte[] key, byte[] iv)> _keys = new Lazy<(byte[], byte[])>(() =>
        {
            byte[] h = SHA256.HashData(Eldelin.MachineId.GetMachineId().ToByteArray());
            return (h[..16], h[16..]);
        });

        static Aes _Create()
        {
            var aes = Aes.Create();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            aes.Key = _keys.Value.key;
            aes.IV = _keys.Value.iv;
            return aes;
        }

        public static byte[] Encrypt(byte[] data)
        {
            using (var aes = _Create())
            using (var enc = aes.CreateEncryptor())
                return enc.TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] Decrypt(byte[] data)
        {
            using (var aes = _Create())
            using (var dec = aes.CreateDecryptor())
                return dec.TransformFinalBlock(data, 0, data.Length);
        }

        public static string EncryptString(string s)
        {
            if (s == null) return null;
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(s)));
        }

        public static string DecryptString(string s)
        {
            if (s == null) return null;
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(s)));
        }

        /// <summary>
        /// Base16 (lower case hex) form, for use in URLs and file names.
        /// </summary>
        public static string EncryptString16(string s)
        {
            if (s == null) return null;
            return Convert.ToHexString(Encrypt(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
        }

        public static string DecryptString16(string s)
        {
            if (s == null) return null;
            return Encoding.UTF8.GetString(Decrypt(Convert.FromHexString(s)));
        }

        /// <summary>
        /// Writes text encrypted to the file; null deletes the file.
        /// </summary>
        public static void SaveRegistry(string path, string text)
        {
            try
            {
                if (text == null)
                {
                    if (File.Exists(path)) File.Delete(path);
                    return;
                }
                File.WriteAllText(path, EncryptString(text));
            }
            catch (Exception e)
            {
                Log.WriteWarning("[broker/registry] failed to save '{0}': {1}", path, e.Message);
            }
        }

        /// <summary>
        /// The text SaveRegistry wrote, or null when the file is missing or can't be read.
        /// </summary>
        public static string LoadRegistry(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;
                return DecryptString(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Log.WriteWarning("[broker/registry] failed to load '{0}': {1}", path, e.Message);
                return null;
            }
        }
    }
}
