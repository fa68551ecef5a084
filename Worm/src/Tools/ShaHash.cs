/*
 * SHA-1 hash of a text as Base64. The 28 characters fit the default 40-character string column in
 * which users' password hashes are kept.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Worm.Tools
{
    public static class ShaHash
    {
        public static string ComputeBase64(string text)
        {
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }
    }
}
