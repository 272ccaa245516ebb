/*
 * Checks free space on the drive holding a target path before storing, copying or unpacking data,
 * keeping a small reserve or a size margin.
 */
using System;
using System.IO;

namespace VLabResource
{
    /// <summary>
    /// 硬盘相关辅助类
    /// </summary>
    internal sealed class HardDiskHelper
    {
        /// <summary>
        /// 检测指定路径所在的硬盘存储是否足够
        /// </summary>
        /// <param name="path"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool CheckStoreSpace(string path, long size)
        {
            // 保留1K
            long freeSpace = HardDiskUtility.GetDriveTotalFreeSpace(Path.GetPathRoot(path));
            // E.g. 10,000 bytes free and size 9,000: 9,000 + 1,024 = 10,024 exceeds 10,000, so
            // false. Errors from the space query are not caught here, unlike the two checks below.
            if (freeSpace < size + 1024)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检测是否有足够的空间复制文件
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        public static bool CheckCopySpace(string sourceFile, string destFile)
        {
            // A missing source returns false, the same result as too little space.
            if (!File.Exists(sourceFile))
            {
                return false;
            }

            try
            {
                // Space is measured on the destination's drive root, while the needed amount is
                // the source file's length plus the 1 KB reserve.
                long freeSpace = HardDiskUtility.GetDriveTotalFreeSpace(Path.GetPathRoot(destFile));
                FileInfo info = new FileInfo(sourceFile);
                // 保留1K
                if (freeSpace < info.Length + 1024)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure to query the drive or read the file is logged and reported as not
                // enough space.
                LogUtility.LogError("CheckCopySpace error: {0}\r\n{1}", ex.Message, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 检测是否有足够的空间解压文件
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="unZipDir"></param>
        /// <returns></returns>
        public static bool CheckUnzipSpace(string sourceFile, string unZipDir)
        {
            if (!File.Exists(sourceFile))
            {
                return false;
            }

            try
            {
                // Needs twice the archive's size free, with no reserve: a 300 MB archive needs 600
                // MB on the drive of unZipDir.
                long freeSpace = HardDiskUtility.GetDriveTotalFreeSpace(Path.GetPathRoot(unZipDir));
                FileInfo info = new FileInfo(sourceFile);
                // 至少提供压缩文件两倍大小的存储
                if (freeSpace < info.Length * 2)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogUtility.LogError("CheckUnzipSpace error: {0}\r\n{1}", ex.Message, ex.StackTrace);
                return false;
            }
        }
    }
}
