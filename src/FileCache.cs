/*
 * Maps cache names to files under one directory, then looks up, copies or renames them. Failures
 * come back as a false return plus an out exception rather than being thrown. ResolveCachePath is
 * the single place where names become paths, and the other methods build on it. A failed move
 * still counts as success when both files exist with equal MD5 hashes.
 */
#region

using System;
using System.IO;

#endregion

namespace VLabResource
{
    internal class FileCache : IFileCache
    {
        public string CacheDir { get; }

        public FileCache(string cacheDir)
        {
            CacheDir = cacheDir;
        }

        public string ResolveCachePath(string cacheName)
        {
            // Joins with a forward slash without validating either part; for example, CacheDir
            // "C:/cache" and name "a.bin" give "C:/cache/a.bin".
            return string.Format("{0}/{1}", CacheDir, cacheName);
        }

        public string GetCacheFile(string cacheName)
        {
            var cachePath = ResolveCachePath(cacheName);
            if (File.Exists(cachePath))
            {
                return cachePath;
            }

            // Null means no file exists at the resolved path, so callers must check before use.
            return null;
        }

        public bool CopyCacheFileTo(string cacheName, string destFilePath, out Exception error)
        {
            error = null;

            // check whether the cache path is same as dest path
            var cachePath = Path.GetFullPath(ResolveCachePath(cacheName));
            destFilePath = Path.GetFullPath(destFilePath);
            // Both paths are normalized first so that differently written forms of one file
            // compare equal; copying a file onto itself counts as done.
            if (destFilePath == cachePath)
            {
                return true;
            }

            try
            {
                // check the directory exists
                var dir = Path.GetDirectoryName(destFilePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Overwrite is enabled, so an existing destination file is replaced.
                File.Copy(cachePath, destFilePath, true);
            }
            catch (Exception exc)
            {
                error = exc;
                return false;
            }

            return true;
        }

        public bool MoveCacheFile(string sourceName, string destName, out Exception error)
        {
            error = null;
            // Equal names resolve to the same path, so there is nothing to move.
            if (sourceName == destName)
            {
                return true;
            }

            var sourceCachePath = this.ResolveCachePath(sourceName);
            var destCachePath = this.ResolveCachePath(destName);

            try
            {
                File.Move(sourceCachePath, destCachePath);
            }
            catch (Exception exc)
            {
                if (File.Exists(sourceCachePath) && File.Exists(destCachePath))
                {
                    var md5 = MD5Utility.GetMD5HashFromFile(sourceCachePath);
                    var destMd5 = MD5Utility.GetMD5HashFromFile(destCachePath);
                    // Matching hashes mean the destination already holds the same content, so the
                    // move counts as completed; a failed delete of the source is ignored.
                    if (md5 == destMd5)
                    {
                        // the same file, delete source
                        try
                        {
                            File.Delete(sourceCachePath);
                        }
                        catch
                        {
                        }

                        return true;
                    }
                }

                error = exc;
                return false;
            }

            return true;
        }
    }
}
