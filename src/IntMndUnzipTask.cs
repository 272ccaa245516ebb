using System;
using VLab.ZipManager;
using VLab.ZipManager.Single;
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// Asynchronous unzip stage; callbacks are dropped once State leaves Working, so Pause, Block
    /// or Stop silence it.
    /// </summary>
    internal class IntMndUnzipTask : Task, IIntMndDownTask
    {
        public string Key { get; protected set; }
        protected string zipFile;
        protected string unzipDir;

        protected bool isUnZipping;

        public IntMndUnzipTask(IVLabResContext context, string zipFile, string unzipDir)
            :base(context)
        {
            this.zipFile = zipFile;
            this.unzipDir = unzipDir;
            // A hash of the joined paths, with the same collision risk as the copy task.
            Key = (zipFile + unzipDir).GetHashCode().ToString();
        }

        public override bool Start()
        {
            // Tracks the last reported progress so completion can be topped up to exactly 1.
            float lastProgress = 0;

            //解压校验磁盘空间
            if (!HardDiskHelper.CheckUnzipSpace(zipFile, unzipDir))
            {
                string format = "The free space of unZipDir {0} is not enough.";

                InvokeErrorCallback(new ErrorInfo(ErrorCode.LocalDownNoSpace, string.Format(format, unzipDir)));
                return false;
            }
            isUnZipping = true;

            // State turns Working before the call, since the callbacks come from another thread and
            // may arrive before it returns.
            State = TaskState.Working;
            var returnStr = ZipManagerCore.Instance.AsyncUnZipFile(zipFile, unzipDir, (progress) =>
            {
                if (State != TaskState.Working)
                {
                    return;
                }

                lastProgress = progress;
                InvokeProgressCallback(progress);

            }, (dir) =>
            {
                // Cleared before the State check so the flag is reset even for a stopped task.
                isUnZipping = false;

                if (State != TaskState.Working)
                {
                    return;
                }

                // Ensures listeners see a final progress of 1 even if the unzip never reported it.
                if (lastProgress < 1)
                {
                    lastProgress = 1;
                    InvokeProgressCallback(lastProgress);
                }

                InvokeFinishedCallback(dir);
            },
            (error) =>
            {
                isUnZipping = false;

                if (State != TaskState.Working)
                {
                    return;
                }

                InvokeErrorCallback(SystemCoder.ResolveInfo(error));
            });

            // An empty return means the unzip did not start, which is reported as an error unless
            // the error callback already did so.
            if (string.IsNullOrEmpty(returnStr))
            {
                isUnZipping = false;
                if (State != TaskState.Error)
                {
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.VLabInternal, string.Format("The unzip of {0} did not start.", zipFile)));
                }
                return false;
            }

            return true;
        }

        public override bool Block()
        {
            State = TaskState.Block;
            return true;
        }

        public override bool Pause()
        {
            State = TaskState.Pause;
            return true;
        }

        public override bool Resume()
        {
            if (State == TaskState.Working)
            {
                return true;
            }

            // An unzip still running is taken up again, so no second one writes into the same
            // folder; otherwise Resume restarts the unzip from the beginning.
            if (isUnZipping)
            {
                State = TaskState.Working;
                return true;
            }
            return Start();
        }

        public override bool Stop()
        {
            State = TaskState.Stop;
            return true;
        }
    }

}
