/*
 * Reads a whole file as text or bytes. Each method returns null when the path is null or empty,
 * when the file does not exist, or when reading throws. In the last case the exception message and
 * stack trace are logged through LogUtility.
 */
using System;
using System.IO;

namespace VLabResource
{
    /// <summary>
    /// 文件读取帮助类
    /// </summary>
    internal static class FileReader
    {
        /// <summary>
        /// 读取字符串文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>读取的字符串内容</returns>
        public static string ReadStringFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            try
            {
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                stream.Seek(0, SeekOrigin.Begin);

                // StreamReader picks the encoding from a byte-order mark when the file has one and
                // reads UTF-8 otherwise.
                StreamReader reader = new StreamReader(stream);
                string jsonString = reader.ReadToEnd();
                reader.Close();
                stream.Close();

                return jsonString;
            }
            catch (Exception e)
            {
                LogUtility.LogError("[FileReader] ReadStringFromFile exception: {0}\r\n{1}", e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// 读取二进制文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>读取出来的字节数组</returns>
        public static byte[] ReadBytesFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            try
            {
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                stream.Seek(0, SeekOrigin.Begin);
                // The buffer is sized from the length at open. If the file shrinks while it is
                // read, Read returns 0, the loop ends, and the rest of the buffer stays zero.
                byte[] result = new byte[stream.Length];
                // Read may return fewer bytes than asked, so it is called until the buffer is full.
                int offset = 0, count;
                while (offset < result.Length && (count = stream.Read(result, offset, result.Length - offset)) > 0)
                {
                    offset += count;
                }
                stream.Close();

                return result;
            }
            catch (Exception e)
            {
                LogUtility.LogError("[FileReader] ReadBytesFromFile exception: {0}\r\n{1}", e.Message, e.StackTrace);
                return null;
            }
        }
    }
}
