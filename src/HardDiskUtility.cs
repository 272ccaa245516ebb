namespace VLabResource
{
    /// <summary>
    /// 硬盘实用类
    /// </summary>
    internal sealed class HardDiskUtility
    {
        /// <summary>
        /// 磁盘符号后缀
        /// </summary>
        public const string DRIVE_SUFFIX = ":\\";

        /// <summary>
        /// 获取指定盘符总大小
        /// </summary>
        /// <param name="driveName">盘符名</param>
        /// <returns>大小（单位为字节）</returns>
        public static long GetDriveTotalSize(string driveName)
        {
            if (string.IsNullOrEmpty(driveName))
            {
                return 0;
            }

            // Accepts both "C" and "C:\\"; a name like "C:" becomes "C::\\" and never matches.
            // A "/" root, as on Linux, is already a drive name.
            if (!driveName.EndsWith(DRIVE_SUFFIX) && !driveName.EndsWith("/"))
            {
                driveName += DRIVE_SUFFIX;
            }

            System.IO.DriveInfo[] driveInfos = System.IO.DriveInfo.GetDrives();
            foreach (var driveInfo in driveInfos)
            {
                if (driveInfo.Name == driveName)
                {
                    return driveInfo.TotalSize;
                }
            }

            return 0;
        }

        /// <summary>
        /// 获取指定盘符剩余大小
        /// </summary>
        /// <param name="driveName">盘符名</param>
        /// <returns>剩余大小（单位为字节）</returns>
        public static long GetDriveTotalFreeSpace(string driveName)
        {
            if (string.IsNullOrEmpty(driveName))
            {
                return 0;
            }

            // A "/" root, as on Linux, is already a drive name.
            if (!driveName.EndsWith(DRIVE_SUFFIX) && !driveName.EndsWith("/"))
            {
                driveName += DRIVE_SUFFIX;
            }

            System.IO.DriveInfo[] driveInfos = System.IO.DriveInfo.GetDrives();
            foreach (var driveInfo in driveInfos)
            {
                if (driveInfo.Name == driveName)
                {
                    // TotalFreeSpace counts all free bytes on the drive, ignoring the current
                    // user's quota.
                    return driveInfo.TotalFreeSpace;
                }
            }

            return 0;
        }
    }
}
