/*
 * Computes MD5 digests of byte arrays, strings and files. The result is BitConverter's form:
 * uppercase hex pairs joined by hyphens. NormalizeMD5Hash turns that into the plain lowercase
 * 32-character form. The string and file overloads return null on null input, and the file
 * overload also returns null on a missing file or a read error.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace VLabResource
{
    /// <summary>
    /// MD5计算实用类
    /// </summary>
    public sealed class MD5Utility
    {
        /// <summary>
        /// 获取源字符串的MD5值
        /// </summary>
        /// <param name="source">源字节数组</param>
        /// <returns></returns>
        public static string GetMD5Hash(byte[] source)
        {
            if (source == null)
            {
                return null;
            }

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(source);

            // The 16 digest bytes become 47 characters: 32 hex digits plus 15 hyphens.
            return System.BitConverter.ToString(result);
        }

        /// <summary>
        /// 获取源字符串的MD5值
        /// </summary>
        /// <param name="source">源字符串</param>
        /// <returns></returns>
        public static string GetMD5Hash(string source)
        {
            if (source == null)
            {
                return null;
            }

            // Encoding.Default converts the string, so the digest depends on that encoding and not
            // on a fixed one such as UTF-8.
            return GetMD5Hash(Encoding.Default.GetBytes(source));
        }

        /// <summary>
        /// 获取源字符串的标准格式MD5值
        /// </summary>
        /// <param name="source">源字符串</param>
        /// <returns></returns>
        public static string GetNormalizeMD5Hash(string source)
        {
            // A null source gives a null digest, which NormalizeMD5Hash turns into an empty
            // string.
            return NormalizeMD5Hash(GetMD5Hash(source));
        }

        /// <summary>
        /// 计算文件的MD5值
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            try
            {
                // Read access alone, so a read-only file is hashed too.
                using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    // The stream is hashed from its current position to the end, here the whole
                    // file.
                    byte[] retVal = md5.ComputeHash(file);
                    return System.BitConverter.ToString(retVal);
                }
            }
            catch (System.Exception e)
            {
                LogUtility.LogError("[MD5Utility] GetMD5HashFromFile Exception: {0}\r\n{1}", e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 将MD5 Hash值格式化为标准的格式
        /// </summary>
        /// <param name="md5Hash">原始MD5 Hash值</param>
        /// <returns></returns>
        public static string NormalizeMD5Hash(string md5Hash)
        {
            // Null or empty input yields string.Empty, never null.
            if (string.IsNullOrEmpty(md5Hash))
            {
                return string.Empty;
            }

            // For example, "AB-CD-…" becomes "abcd…".
            md5Hash = md5Hash.Replace("-", string.Empty);
            return md5Hash.ToLower();
        }
    }
}
