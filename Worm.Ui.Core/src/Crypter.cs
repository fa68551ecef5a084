using System;
using System.Security.Cryptography;
using System.Text;

namespace Worm.Ui.Core
{
    public class Crypter
    {
        private const string Key = "PLACEHOLDER_KEY_24_CHARS";

        /// <summary>
        /// Encrypts a string using 
        /// Triple DES Encryption Algorithm.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            if (string.IsNullOrEmpty(toEncrypt))
                return "";

            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            var tdes = GetTripleDesCryptoServiceProvider(useHashing);

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Decrypts a string using 
        /// Triple DES Encryption Algorithm.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            if (string.IsNullOrEmpty(cipherString))
                return "";

            try
            {
                byte[] toDecryptArray = Convert.FromBase64String(cipherString);

                var tdes = GetTripleDesCryptoServiceProvider(useHashing);

                ICryptoTransform cTransform = tdes.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
                tdes.Clear();
                return Encoding.UTF8.GetString(resultArray);
            }
            catch
            {
                return "";
            }
        }

        private static TripleDESCryptoServiceProvider GetTripleDesCryptoServiceProvider(bool useHashing)
        {
            byte[] keyArray;

            //if hashing was selected we need to use the MD5CryptoServiceProvider class
            //to Compute the hash value from the key value and to store it in the byte array
            if (useHashing)
            {
                //Compute the hash for the key
                //Store the returned value in the keyArray variable
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(Key));
                hashmd5.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(Key);
            }
            var tdes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            return tdes;
        }
    }
}
