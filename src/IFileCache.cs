/*
 * A cache of named files in one directory; copy and move return a bool and give back an Exception
 * through an out parameter.
 */
using System;

namespace VLabResource
{
	internal interface IFileCache
	{
		string CacheDir { get; }

		string ResolveCachePath(string cacheName);

		string GetCacheFile(string cacheName);

		bool CopyCacheFileTo(string cacheName, string destFilePath, out Exception error);

		bool MoveCacheFile(string sourceName, string destName, out Exception error);
	}
}
