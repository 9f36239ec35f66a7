/*
 * Encrypts and decrypts strings with AES in ECB mode with PKCS7 padding, using the UTF-8 bytes of
 * key as the key and Base64 for the ciphertext. Decrypt reverses Encrypt when given the same key,
 * and ECB uses no IV, so equal input and key always give equal output.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using ElneTor.Entities;

namespace ElneTor.Utils
{
    class AESEncode
    {
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="toEncrypt">待加密字符串</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Encrypt(String toEncrypt, String key)
        {
            // The key must encode to 16, 24 or 32 UTF-8 bytes, or setting rDel.Key throws
            // CryptographicException.
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptBytes = Encoding.UTF8.GetBytes(toEncrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyBytes;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateEncryptor();

            // PKCS7 pads to a 16-byte multiple: 5 bytes become 16 (24 Base64 characters), and
            // exactly 16 bytes become 32.
            byte[] resultBytes = cTransform.TransformFinalBlock(toEncryptBytes, 0, toEncryptBytes.Length);

            return Convert.ToBase64String(resultBytes, 0, resultBytes.Length);
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="toDecrypt">待解密字符串</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Decrypt(String toDecrypt, String key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] toDecryptBytes = Convert.FromBase64String(toDecrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyBytes;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateDecryptor();

            // A wrong key or altered ciphertext usually fails the padding check and throws
            // CryptographicException.
            byte[] resultBytes = cTransform.TransformFinalBlock(toDecryptBytes, 0, toDecryptBytes.Length);

            return Encoding.UTF8.GetString(resultBytes);
        }
    }
}
