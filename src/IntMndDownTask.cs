/*
 * Downloads one URL into the shared cache, reusing a cached file when one is present. Each
 * constructor derives a cache name. Start then either finishes at once from the cached file or
 * asks the web request manager to download into a temporary file, which OnTaskFinished moves to
 * the cache name before reporting SaveFile. Block, Pause, Resume and Stop act on the request ID
 * returned by the download call, and Idle means no request exists yet.
 */
using System;
using System.IO;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    class IntMndDownTask : DownloadTask,IIntMndDownTask
    {
        /// <summary>
        /// Key is the URL's string hash code, so two tasks for the same URL share a key within one
        /// process.
        /// </summary>
        public string Key { get; protected set; }

        protected string requestID;
        protected string cacheName;

        public IntMndDownTask(IVLabResContext context,string url, int timeOut) : base(context, url, timeOut, null)
        {
            this.Key = url.GetHashCode().ToString();
            string ext = ResolveCacheExtension(url);
            // A bare URL is cached under its MD5 hash plus the URL's extension, or plus ".cache"
            // when the URL has none.
            cacheName = string.Format("{0}{1}", MD5Utility.GetNormalizeMD5Hash(url), ext);
            SaveFile = context.Cache.ResolveCachePath(cacheName);
        }

        public IntMndDownTask(IVLabResContext context, AbstractLanguagePkgModuleData data, int timeOut) : base(context, data.PackageUrl, timeOut, null)
        {
            this.Key = data.PackageUrl.GetHashCode().ToString();
            string ext = ResolveCacheExtension(data.PackageUrl);
            // Language packages are named by code, version and language, so the same code and
            // version in two languages get two cache files.
            cacheName = string.Format("{0}_{1}_{2}{3}", data.Code, data.Version, data.LanguageCode, ext);
            SaveFile = context.Cache.ResolveCachePath(cacheName);
        }

        public IntMndDownTask(IVLabResContext context, AbstractModuleData data, int timeOut) : base(context, data.PackageUrl, timeOut, null)
        {
            this.Key = data.PackageUrl.GetHashCode().ToString();
            string ext = ResolveCacheExtension(data.PackageUrl);
            // Other modules include the release number in the name, so a new release of the same
            // version does not match an older cached file.
            cacheName = string.Format("{0}_{1}_{2}{3}", data.Code, data.Version,data.ReleaseNum, ext);
            SaveFile = context.Cache.ResolveCachePath(cacheName);
        }



        /// <summary>
        /// 开始
        /// </summary>
        /// <returns>如果成功则返回true，否则返回false。如果返回true，实际上有以下3种情况：下载任务直接开始了；
        /// 待下载的目标已经存在，直接返回了目标保存路径；下载任务已经完成，直接返回了目标保存路径；
        /// 对于返回true的后两种情况，将直接调用OnFinishedCallback方法，其数据为下载后的资源文件完整路径</returns>
        public override bool Start()
        {
            if (State == TaskState.Working)
                return true;

            // State becomes Working before any callback can run in this call, so the state set by
            // the finished or error path is the last one written.
            State = TaskState.Working;

            #region 如果已经有了正确的缓存文件，则不用从服务器下载

            string cacheFile = context.Cache.GetCacheFile(cacheName);
            if (!String.IsNullOrEmpty(cacheFile))
            {
                // 不需要再下载，则直接为进度赋值
                OnTaskProgress(1);
                OnTaskFinished(cacheFile);
                return true;
            }

            #endregion

            try
            {
                // 这儿的缓存文件赋了个新的扩展名，用于分类临时缓存文件
                string downTempCacheName = cacheName;

                // 通过应用程序名称来分别建立下载的临时缓存目录
                string appTag = context.Config.ApplicationTag;
                if (!string.IsNullOrEmpty(appTag))
                {
                    // An application tag is added as an extra extension, so "abc.zip" with tag
                    // "lab" becomes "abc.zip.lab". This keeps the partial downloads of different
                    // applications apart.
                    downTempCacheName += string.Format(".{0}", appTag);
                }

                // 得到下载服务器返回的临时文件的路径
                string resPath = context.Cache.ResolveCachePath(downTempCacheName);

                if (File.Exists(resPath))
                {
                    File.Delete(resPath);
                }
                else
                {
                    // 资源磁盘存储的文件目录
                    string resDir = Path.GetDirectoryName(resPath);

                    // 确保目录存在
                    if (!Directory.Exists(resDir))
                    {
                        Directory.CreateDirectory(resDir);
                    }
                }

                string fileName = string.Format("{0}.temp", downTempCacheName);

                // The returned request ID is what Pause, Resume, Cancel and SetPriority later
                // address. Callbacks can arrive during this call, which is why Error is checked
                // right after it.
                requestID = context.WebRquestMr.DownLoad(Url, resPath, fileName, TimeOut, priorityLevel,
                                                           OnTaskProgress,
                                                           OnTaskFinished,
                                                           OnTaskError);

                if (State == TaskState.Error) { return false; }

                return true;
            }
            catch (Exception e)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.UnknownException, e.Message));
                return false;
            }
        }

        public override bool Block()
        {
            if (State == TaskState.Block)
                return true;

            // An Idle task has no request yet, so only the state changes; a later Resume then goes
            // through Start.
            if (State == TaskState.Idle)
            {
                State = TaskState.Block;
                return true;
            }

            context.WebRquestMr.Pause(requestID);

            State = TaskState.Block;

            return true;
        }

        public override bool Pause()
        {
            if (State == TaskState.Pause)
                return true;

            if (State == TaskState.Idle)
            {
                State = TaskState.Pause;
                return true;
            }

            context.WebRquestMr.Pause(requestID);

            State = TaskState.Pause;

            return true;
        }

        public override bool Resume()
        {
            if (State == TaskState.Working)
                return true;

            if (State == TaskState.Idle)
            {
                return Start();
            }

            TaskState oldState = State;//保存当前状态

            State = TaskState.Working;
            // A negative result means the request could not be resumed. The previous state is
            // restored and Start runs again, which uses the cached file if it now exists.
            int hr = context.WebRquestMr.Resume(requestID);
            if (hr < 0)
            {
                State = oldState;
                return Start();
            }

            if (State == TaskState.Error) { return false; }

            return true;
        }

        public override bool Stop()
        {
            if (State == TaskState.Stop)
                return true;

            if (State == TaskState.Idle || State == TaskState.Finished)
            {
                State = TaskState.Stop;
                return true;
            }

            context.WebRquestMr.Cancel(requestID);

            State = TaskState.Stop;

            return true;
        }

        public override void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            this.priorityLevel = priorityLevel;
            this.priority = priority;

            // Before the first Start the new priority is only stored; Start later passes
            // priorityLevel to the download call.
            if (State != TaskState.Idle)
            {
                context.WebRquestMr.SetPriority(requestID, priorityLevel);
            }
        }

        protected virtual void OnTaskProgress(float progress)
        {
            InvokeProgressCallback(progress);
        }

        protected virtual void OnTaskFinished(object data)
        {
            // The data is a file path: either the downloaded temporary file or, on the cache hit
            // in Start, the cached file itself. Only its file name is given to the cache to move
            // to cacheName, and on success the result is SaveFile rather than that path.
            string tempFileName = Path.GetFileName(data as string);
            Exception moveTempFileException;
            context.Cache.MoveCacheFile(tempFileName, cacheName, out moveTempFileException);

            if (moveTempFileException == null)
            {
                InvokeFinishedCallback(SaveFile);
            }
            else
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.UnknownException, moveTempFileException.Message));
            }
        }

        protected virtual void OnTaskError(int errorCode, string errorMsg)
        {
            ErrorInfo err = new ErrorInfo(ErrorCoder.ResolveErrorCode(errorCode), errorMsg);
            InvokeErrorCallback(err);
        }

        protected string ResolveCacheExtension(params string[] references)
        {
            // Returns the extension of the first reference that has one, so ".../pkg.zip" gives
            // ".zip". A reference that Path.GetExtension rejects is skipped, and ".cache" is the
            // fallback.
            string ext = ".cache";
            if (references == null || references.Length == 0) { return ext; }
            foreach (string reference in references)
            {
                if (!string.IsNullOrEmpty(reference))
                {
                    try
                    {
                        string refExt = Path.GetExtension(reference);
                        if (string.IsNullOrEmpty(refExt)) { continue; }
                        return refExt;
                    }
                    catch { continue; }
                }
            }
            return ext;
        }
    }
}
