/*
 * Copies one file to a destination path as a task with the same Start, Pause, Resume and Stop
 * shape as the download tasks, reporting through the progress, finished and error callbacks. Start
 * does the whole copy synchronously in CopyFileTo. It then reports progress 1 and the destination
 * path, or an ErrorInfo. The other state methods only set State.
 */
using System;
using System.IO;
using VLabInterface;

namespace VLabResource
{
    internal class IntMndCopyTask : Task, IIntMndDownTask
    {
        /// <summary>
        /// Equal source and destination strings give equal Keys, since the Key is the hash of the
        /// two paths joined.
        /// </summary>
        public string Key { get; protected set; }
        protected string sourceFile;
        protected string destFile;

        public IntMndCopyTask(IVLabResContext context, string sourceFile, string destFile)
            :base(context)
        {
            this.sourceFile = sourceFile;
            this.destFile = destFile;
            //的确可能存在sourceFile + destFile字符串拼接在一起，有相同的Key
            Key = (sourceFile + destFile).GetHashCode().ToString();
        }

        public override bool Start()
        {
            // A task already Working reports success without copying again.
            if (State == TaskState.Working)
            {
                return true;
            }

            State = TaskState.Working;

            ErrorInfo error;
            if (CopyFileTo(sourceFile, destFile, out error))
            {
                InvokeProgressCallback(1);

                InvokeFinishedCallback(destFile);

                return true;
            }
            else
            {
                InvokeErrorCallback(error);

                return false;
            }
        }

        /// <summary>
        /// The copy runs to completion inside Start and checks no State on the way, so these
        /// setters cannot interrupt it; they only change what a later Start or Resume does.
        /// </summary>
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

            // Any state other than Working makes Resume run the whole copy again from the start.
            return Start();
        }

        public override bool Stop()
        {
            State = TaskState.Stop;
            return true;
        }

        protected bool CopyFileTo(string sourceFile, string destFile, out ErrorInfo error)
        {
            error = null;

            // Both paths are made absolute first, so that a relative and an absolute spelling of
            // one file compare equal and the file is not copied onto itself.
            sourceFile = Path.GetFullPath(sourceFile);
            destFile = Path.GetFullPath(destFile);

            //如果路径一样，代表同一目标文件，无需复制
            if (destFile == sourceFile)
            {
                return true;
            }

            // Free space is checked before any folder is created or anything is written.
            if (!HardDiskHelper.CheckCopySpace(sourceFile, destFile))
            {
                string format = "The free space of destFile {0} is not enough.";

                error = new ErrorInfo(ErrorCode.LocalDownNoSpace, string.Format(format, destFile));
                return false;
            }

            try
            {
                string fileDir = Path.GetDirectoryName(destFile);

                // Missing parent folders are created first; the copy then overwrites any existing
                // destination file.
                if (!Directory.Exists(fileDir))
                {
                    Directory.CreateDirectory(fileDir);
                }

                //直接使用Copy复制文件
                File.Copy(sourceFile, destFile, true);
            }
            catch (Exception e)
            {
                // Any exception from folder creation or copying is returned as an ErrorInfo
                // instead of being thrown.
                error = SystemCoder.ResolveInfo(e);
                return false;
            }
            return true;
        }
    }
}
