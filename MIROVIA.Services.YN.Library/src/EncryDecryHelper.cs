/*
 * Provides string encryption and hashing. DESEncrypt and DESDecrypt are a matched pair: both turn
 * the key string into UTF-16 bytes and use those bytes as both key and IV. The plaintext is
 * handled as UTF-16 and the ciphertext as Base64, so text encrypted by one method is read back by
 * the other with the same key string. Both return an empty string instead of throwing. The three
 * MD5 methods differ in the text encoding they hash and in the case of their hex output.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// 加密解密帮助类
    /// </summary>
    public class EncryDecryHelper
    {
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="OriginalValue"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static string DESEncrypt(string OriginalValue, string Key)
        {
            string reuslt = string.Empty;
            try
            {
                DESCryptoServiceProvider de = new DESCryptoServiceProvider();
                // DES needs an 8-byte key and IV, and UTF-16 gives two bytes per character, so
                // only a 4-character key string works. Other lengths make CreateEncryptor throw,
                // and the method then returns an empty string.
                byte[] key = System.Text.Encoding.Unicode.GetBytes(Key);
                byte[] data = System.Text.Encoding.Unicode.GetBytes(OriginalValue);
                MemoryStream ms = new MemoryStream();
                CryptoStream encStream = new CryptoStream(ms, de.CreateEncryptor(key, key), CryptoStreamMode.Write);
                encStream.Write(data, 0, data.Length);
                encStream.FlushFinalBlock();
                reuslt = Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception)
            {
            }
            return reuslt;
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="OriginalValue"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static string DESDecrypt(string OriginalValue, string Key)
        {
            string reuslt = string.Empty;
            try
            {
                    DESCryptoServiceProvider de = new DESCryptoServiceProvider();
                    byte[] key = System.Text.Encoding.Unicode.GetBytes(Key);
                    // The input must be Base64 produced with the same key. Other text, or a
                    // padding check that fails under this key, throws inside the try and gives an
                    // empty string.
                    byte[] data = Convert.FromBase64String(OriginalValue);
                    MemoryStream ms = new MemoryStream();
                    CryptoStream encStream = new CryptoStream(ms, de.CreateDecryptor(key, key), CryptoStreamMode.Write);
                    encStream.Write(data, 0, data.Length);
                    encStream.FlushFinalBlock();
                    reuslt = Encoding.Unicode.GetString(ms.ToArray());
            }
            catch (Exception)
            {
            }
            return reuslt;
        }

        /// <summary>
        /// 哈希加密
        /// </summary>
        /// <returns></returns>
        public static string MD5ToString(string OriginalValue)
        {
            // Hashes the bytes from Encoding.Default, which depends on the runtime and system, and
            // returns 32 uppercase hex digits with the dashes of BitConverter removed.
            byte[] buffer = System.Text.Encoding.Default.GetBytes(OriginalValue);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();//实例化一个md5对像
            byte[] Hash = md5.ComputeHash(buffer);//加密后的值
            string bufferToString = BitConverter.ToString(Hash).Replace("-", "");
            return bufferToString;
        }
        /// <summary>
        /// 获取字符串的MD5(32位大写)
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        public static string GetMd5FromString(string sInput)
        {
            // Gives the same output form as MD5ToString but always hashes UTF-8 bytes. The two
            // methods therefore agree only where both encodings give the same bytes, as with plain
            // ASCII text.
            byte[] data = System.Text.Encoding.GetEncoding("utf-8").GetBytes(sInput);
            byte[] md5Data = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(data);
            StringBuilder builder = new StringBuilder(32);
            for (int i = 0; i < md5Data.Length; i++)
            {
                builder.Append(md5Data[i].ToString("x2").ToUpper());
            }
            return builder.ToString();
        }
        /// <summary>
        /// 哈希加密
        /// </summary>
        /// <returns></returns>
        public static string MD5ToLowerString(string OriginalValue)
        {
            //创建MD5对象实例
            System.Security.Cryptography.MD5CryptoServiceProvider md5Serv = new System.Security.Cryptography.MD5CryptoServiceProvider();
            //将字符转换为字节数组
            byte[] bufferByte = Encoding.UTF8.GetBytes(OriginalValue);
            //开始加密
            byte[] md5HashByte = md5Serv.ComputeHash(bufferByte);
            //加密完成
            md5Serv.Clear();
            //加密后的字符串
            string strMd5 = "";
            for (int i = 0; i < md5HashByte.Length; i++)
            {
                // ToString("X") gives a single digit for bytes below 16, so PadLeft keeps every
                // byte at two digits. For example, 0x0A becomes "0A", and then "0a" after ToLower.
                strMd5 += md5HashByte[i].ToString("X").PadLeft(2, '0');
            }
            return strMd5.ToLower();
        }


    }
}
