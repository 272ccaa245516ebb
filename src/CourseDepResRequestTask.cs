/*
 * Runs a course-level task in two phases. Start first checks the .lab path, that the file exists
 * and that there is free disk space, then unzips the course asynchronously. The success callback
 * finds main.raldedor, asks the subclass for a request through CreateDepResRequestTask, and starts
 * it. A pause, block or stop that arrives while the unzip is still running sets
 * isBPSDuringZipping, so the callback returns without creating the request. Resume clears that
 * flag, and calls Start again when no request exists.
 */
using System;
using System.IO;
using VLab.ZipManager.Single;
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// Unzips a course asynchronously, then starts the dependency request that
    /// CreateDepResRequestTask builds for the course's main.raldedor. Pause, block, resume and stop
    /// are passed on to that request.
    /// </summary>
    internal abstract class CourseDepResRequestTask : Task
    {
        protected string coursePath;
        protected int timeOut;
        /// <summary>
        /// Null until the unzip callback creates it. From then on, Block, Pause, Resume and Stop
        /// are forwarded to it before this task's own State changes.
        /// </summary>
        protected ITask requestTask;
        /// <summary>
        /// True from just before the unzip call until either the success or the error callback
        /// runs.
        /// </summary>
        protected bool isUnZipping;
        /// <summary>
        /// Set when a block, pause or stop arrives during the unzip, and checked by the success
        /// callback. Start and Resume clear it.
        /// </summary>
        private bool isBPSDuringZipping = false;

        protected abstract ITask CreateDepResRequestTask(string labMetaFile);

        public CourseDepResRequestTask(IVLabResContext context, string coursePath, int timeOut,
             Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, finishedCallback, errorCallback)
        {
            this.coursePath = coursePath;
            this.timeOut = timeOut;
        }

        public override bool Start()
        {
            // Cleared first so that a restart after a pause during the unzip is not suppressed by
            // the earlier flag.
            isBPSDuringZipping = false;
            if (State == TaskState.Working) return true;
            string tips;
            // This extension check is ordinal and case-sensitive, so "Course.LAB" is rejected
            // here, while UnPackageLabZip ignores case.
            if (string.IsNullOrEmpty(coursePath) || Path.GetExtension(coursePath) != RaldeDorElemenetHelper.LabExt)
            {
                tips = string.Format("The coursePath is invalid, path is {0}", coursePath);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResLocalPathInvalid, tips));
                return false;
            }
            if (!File.Exists(coursePath))
            {
                tips = string.Format("Can not find the course in the path {0}", coursePath);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResLocalPathInvalid, tips));
                return false;
            }
            // Resolves to a folder under %TEMP%, the same one GetLabMetaFilePath looks in after
            // the unzip.
            var unZipDir = RaldeDorFileHelper.GetLabFileUnZipDir(coursePath);
            if (!HardDiskHelper.CheckUnzipSpace(coursePath, unZipDir))
            {
                tips = string.Format("The free space of unZipDir {0} is not enough.", unZipDir);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResNoEnoughSpace, tips));
                return false;
            }

            isUnZipping = true;
            // Working before the call, since the unzip calls back from another thread.
            State = TaskState.Working;

            ZipManagerCore.Instance.AsyncUnZipFile(coursePath, unZipDir, null,
                (dir) =>
                {
                    isUnZipping = false;
                    // State stays Pause, Block or Stop. A later Resume then finds isUnZipping
                    // false and requestTask null, so it runs Start and unzips again.
                    if (isBPSDuringZipping)
                    {
                        return;
                    }
                    var labMetaFile = RaldeDorFileHelper.GetLabMetaFilePath(coursePath);
                    if (!File.Exists(labMetaFile))
                    {
                        tips = string.Format("Can not find the labMetaFile in the path {0}", labMetaFile);
                        InvokeErrorCallback(new ErrorInfo(ErrorCode.ResLocalFileNotFound, tips));
                        return;
                    }

                    requestTask = CreateDepResRequestTask(labMetaFile);
                    // A null request ends the callback and leaves State unchanged.
                    if (requestTask == null) return;
                    if (requestTask.Start())
                    {
                        // If State already reached Finished, Error or Stop by the time the
                        // request's Start returns, it is not overwritten with Working.
                        if (State == TaskState.Finished || State == TaskState.Error || State == TaskState.Stop)
                            return;
                        State = TaskState.Working;
                    }
                }, error =>
                {
                    isUnZipping = false;
                    InvokeErrorCallback(SystemCoder.ResolveInfo(error));
                });

            // An error reported during the unzip call has already set State, so it is returned as
            // is.
            if (State == TaskState.Error)
            {
                return false;
            }
            return true;
        }

        public override bool Block()
        {
            if (State == TaskState.Block) return true;
            // If the request refuses to block, this task keeps its current State and reports
            // failure.
            if (requestTask != null && !requestTask.Block()) return false;
            if (State == TaskState.Error) return false;
            if (State == TaskState.Finished) return true;
            // No request exists yet during the unzip, so this flag is the only way to keep the
            // pending callback from starting one.
            if (isUnZipping)
            {
                isBPSDuringZipping = true;
            }
            State = TaskState.Block;
            return true;
        }

        public override bool Pause()
        {
            if (State == TaskState.Pause) return true;
            if (requestTask != null && !requestTask.Pause()) return false;
            if (State == TaskState.Error) return false;
            if (State == TaskState.Finished) return true;
            if (isUnZipping)
            {
                isBPSDuringZipping = true;
            }
            State = TaskState.Pause;
            return true;
        }

        public override bool Resume()
        {
            isBPSDuringZipping = false;
            if (State == TaskState.Working || State == TaskState.Finished) return true;
            // Idle means the task has not been started yet, so resuming starts it.
            if (State == TaskState.Idle) return Start();
            // After the unzip, resuming either starts from the beginning, when no request was
            // created, or passes the resume on to the request and works again, so that a later
            // pause or block reaches the request.
            if (!isUnZipping)
            {
                if (requestTask == null) return Start();
                if (!requestTask.Resume()) return false;
                if (State == TaskState.Pause || State == TaskState.Block) State = TaskState.Working;
                return true;
            }
            // Still unzipping: the flag was cleared at the top, so setting Working lets the
            // pending callback go on to create and start the request.
            if (State == TaskState.Error) return false;
            if (State == TaskState.Finished) return true;
            State = TaskState.Working;

            return true;
        }

        public override bool Stop()
        {
            if (State == TaskState.Stop) return true;
            // Unlike Block and Pause, Stop does not check for Error or Finished, so it sets Stop
            // from any state once the request agrees.
            if (requestTask != null && !requestTask.Stop()) return false;
            if (isUnZipping)
            {
                isBPSDuringZipping = true;
            }
            State = TaskState.Stop;
            return true;
        }
    }
}
