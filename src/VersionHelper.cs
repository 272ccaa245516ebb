/*
 * Compares dotted version strings by parsing them into System.Version. Null or empty strings are
 * handled before parsing, and a malformed string makes the Version constructor throw.
 */
using System;

namespace VLabResource
{
    static class VersionHelper
    {
        /// <summary>
        /// 比较两个版本号
        /// </summary>
        /// <param name="baseVersion">基础数据版本好</param>
        /// <param name="compareVersion">需要与基础数据版本比较的数据版本号</param>
        /// <returns>compareVersion是否比baseVersion版本高</returns>
        public static bool CheckVersion(string baseVersion, string compareVersion)
        {
            if (string.IsNullOrEmpty(baseVersion))
            {
                // An empty base counts as older than anything, including an empty compareVersion.
                return true;
            }
            if (string.IsNullOrEmpty(compareVersion))
            {
                return false;
            }
            // 例子： "2.2.0.3"
            var baseVersionNum = new Version(baseVersion);
            var version = new Version(compareVersion);
            // Components are compared as numbers, so "2.10" is newer than "2.9". Missing
            // components rank lower, so "2.2.0" is newer than "2.2".
            return version > baseVersionNum;
        }

        /// <summary>
        /// 判断两个版本是否一致
        /// </summary>
        /// <param name="baseVersion"></param>
        /// <param name="compareVersion"></param>
        /// <returns></returns>
        public static bool CheckSameVersion(string baseVersion, string compareVersion)
        {
            if (string.IsNullOrEmpty(baseVersion) && string.IsNullOrEmpty(compareVersion))
            {
                return true;
            }
            if (string.IsNullOrEmpty(baseVersion))
            {
                return false;
            }
            if (string.IsNullOrEmpty(compareVersion))
            {
                return false;
            }

            var baseVersionNum = new Version(baseVersion);
            var version = new Version(compareVersion);
            // Equality is by value, but "1.0" and "1.0.0" are not equal because of the missing
            // build component.
            return version == baseVersionNum;
        }

        public static string Max(string version1, string version2)
        {
            if (string.IsNullOrEmpty(version1))
            {
                return version2;
            }
            if (string.IsNullOrEmpty(version2))
            {
                return version1;
            }
            var v1 = new Version(version1);
            var v2 = new Version(version2);
            // When the two versions are equal, version2 is returned.
            if (!(v1 > v2))
            {
                return version2;
            }
            return version1;
        }
    }
}
