/*
 * Base of the symmetric ciphers: texts are encrypted as UTF-8 and handed over as Base64.
 */
using System;
using System.Text;

namespace Worm.Tools
{
    public abstract class Crypto
    {
        protected abstract byte[] EncryptBytes(byte[] data);

        protected abstract byte[] DecryptBytes(byte[] data);

        public string EncryptToBase64String(string text)
        {
            return Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(text)));
        }

        public string DecryptBase64String(string text)
        {
            return Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(text)));
        }
    }
}
