/*
 * Downloads a file and then unzips it into unZipDir as one task. Download progress is scaled into
 * the first 90 percent. When the download finishes, the inner task is replaced by an
 * IntMndUnzipTask on the downloaded file, which is registered and started in the shared task
 * manager under this task's GUID.
 */
using System;
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    internal class MndDownUnzipTask : MndDownFileTask
    {
        protected string unZipDir;

        public MndDownUnzipTask(IVLabResContext context, string url, int timeOut, string unZipDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, url, timeOut, null, null, progressCallback, finishedCallback, errorCallback)
        {
            // As with the module data, the save path is the download's own cache file.
            this.SaveFile = ((IntMndDownTask)IntMndTask).SaveFile;
            this.unZipDir = unZipDir;
        }

        public MndDownUnzipTask(IVLabResContext context, AbstractModuleData data, int timeOut, string unZipDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, data, timeOut, progressCallback, finishedCallback, errorCallback)
        {
            this.unZipDir = unZipDir;
        }

        public MndDownUnzipTask(IVLabResContext context, AbstractLanguagePkgModuleData data, int timeOut, string unZipDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, data, timeOut, progressCallback, finishedCallback, errorCallback)
        {
            this.unZipDir = unZipDir;
        }

        protected override void OnMndTaskProgress(float progress)
        {
            // For example, download progress 0.5 is reported as 0.45, and a finished download as
            // 0.9.
            progress *= 0.9f;

            OnTaskProgress(progress);
        }

        protected override void OnMndTaskFinished(object data)
        {
            // The download's result is used as the zip path. The unzip task's progress, finish and
            // error go straight to this task's own handlers without scaling.
            IntMndTask = new IntMndUnzipTask(context, data as string, unZipDir);
            context.MndTaskMr.AddTask(IntMndTask, GUID, OnTaskProgress, OnTaskFinished, OnTaskError);
            context.MndTaskMr.StartTask(IntMndTask.Key, GUID);
        }
    }
}
