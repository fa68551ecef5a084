/*
 * AES-256 (CBC) with a key derived from a pass phrase by SHA-256; a null phrase uses the
 * library's own one. Every encryption draws a new IV and puts it before the cipher text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Worm.Tools
{
    public sealed class AesCrypto : Crypto
    {
        private const string DefaultPassPhrase = "Worm.Tools.AesCrypto";
        private readonly byte[] _key;

        public AesCrypto(string passPhrase)
        {
            using (var sha = SHA256.Create())
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes(passPhrase ?? DefaultPassPhrase));
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of the text, e.g. for a binary column.
        /// </summary>
        public byte[] Encrypt(string text) => EncryptBytes(Encoding.UTF8.GetBytes(text));

        public string Decrypt(byte[] data) => Encoding.UTF8.GetString(DecryptBytes(data));

        protected override byte[] EncryptBytes(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (var stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (var encryptor = aes.CreateEncryptor())
                    using (var crypto = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                        crypto.Write(data, 0, data.Length);
                    return stream.ToArray();
                }
            }
        }

        protected override byte[] DecryptBytes(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                var iv = new byte[aes.BlockSize / 8];
                if (data.Length < iv.Length)
                    throw new CryptographicException("Za krótki szyfrogram.");
                Array.Copy(data, iv, iv.Length);
                aes.Key = _key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            }
        }
    }
}
