/*
 * Downloads a file in two manager jobs: an IntMndDownTask fetches the data, and an IntMndCopyTask
 * then copies the result to SaveFile. Progress from the fetch stage is capped at 97.5%, and the
 * copy stage reports through the unscaled handlers and finishes the task.
 */
using System;

namespace VLabResource
{
	internal class MndDownFileTask : MndDownloadTask
	{
		#region attr. & member var.

		protected override IIntMndDownTask IntMndTask { get; set; }

		#endregion attr. & member var.



		#region ctor.

		public MndDownFileTask(IVLabResContext context
            , string url
            , int timeOut
            , string saveFile
            , string md5Hash = null
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, url, timeOut, saveFile, md5Hash, progressCallback, finishedCallback, errorCallback)
        {
            IntMndTask = new IntMndDownTask(context, url, timeOut);
        }

		/// <summary>
		/// SaveFile goes to the base as null and is then taken from the internal task, which
		/// derives it from the module data.
		/// </summary>
		public MndDownFileTask(IVLabResContext context
            , VLabPlatform.AbstractModuleData data
            , int timeOut
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, data.PackageUrl, timeOut, null, null, progressCallback, finishedCallback, errorCallback)
        {
            IntMndDownTask intMndDown = new IntMndDownTask(context, data, timeOut);
            IntMndTask = intMndDown;
            this.SaveFile = intMndDown.SaveFile;
        }

        public MndDownFileTask(IVLabResContext context
           , VLabPlatform.AbstractLanguagePkgModuleData data
           , int timeOut
           , Action<float> progressCallback = null
           , Action<object> finishedCallback = null
           , Action<VLabInterface.ErrorInfo> errorCallback = null)
           : base(context, data.PackageUrl, timeOut, null, null, progressCallback, finishedCallback, errorCallback)
        {
            IntMndDownTask intMndDown = new IntMndDownTask(context, data, timeOut);
            IntMndTask = intMndDown;
            this.SaveFile = intMndDown.SaveFile;
        }

        #endregion ctor.



        #region member function

        protected override void OnMndTaskProgress(float progress)
        {
            // Full fetch progress of 1.0 reports as 0.975, leaving the last 2.5% for the copy
            // stage.
            OnTaskProgress(progress * 0.975f);
        }

        /// <summary>
        /// Replaces IntMndTask with the copy job and registers it with the OnTask* handlers, so its
        /// progress is reported unscaled and its finish ends this task. The data is taken as the
        /// downloaded path, and anything that is not a string becomes null.
        /// </summary>
        protected override void OnMndTaskFinished(object data)
        {
            IntMndTask = new IntMndCopyTask(context, data as string, this.SaveFile);
            context.MndTaskMr.AddTask(IntMndTask, GUID, OnTaskProgress, OnTaskFinished, OnTaskError);
            context.MndTaskMr.StartTask(IntMndTask.Key, GUID);
        }

        #endregion member function
    }
}
