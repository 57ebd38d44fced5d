/*
 * Encrypts and decrypts strings with DES in the provider's default mode and passes ciphertext
 * around as Base64 text. Both methods take the key from the first eight characters of the key
 * string, encoded as UTF-8, and share one fixed static IV, so a value decrypts only with the same
 * key prefix. Neither method throws: on any failure the input comes back unchanged, so the result
 * alone does not show whether the call worked.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace SysFrame.util
{
    public static class EncryptDESString
    {
        static byte[] IV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <param name="encryptKey">加密密钥,要求为8位</param>
        /// <returns>加密成功返回加密后的字符串，失败返回源串</returns>
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                // A key shorter than eight characters makes Substring throw, and non-ASCII
                // characters give more than eight bytes, which DES rejects; both cases end in the
                // catch.
                Byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                Byte[] rgbIV = IV;
                Byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock pads and writes the last block; for example, a 5-byte input
                // becomes one 8-byte block, which Base64 turns into 12 characters.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }
        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="decryptString">待解密的字符串</param>
        /// <param name="decryptKey">解密密钥,要求为8位,和加密密钥相同</param>
        /// <returns>解密成功返回解密后的字符串，失败返源串</returns>
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                Byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                Byte[] rgbIV = IV;
                // Input that is not valid Base64 throws here, so plain text passed in comes back
                // as it was.
                Byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return System.Text.Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }
    }
}
