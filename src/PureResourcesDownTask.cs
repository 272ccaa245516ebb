/*
 * Downloads a caller-supplied list of resource records with one ResourceDownTask per record. Each
 * ResourceInfo reported back is collected into infos, which callers receive. Input is checked in
 * the constructor: a null or empty list, or an empty storeDir, fires ParamsInvalid through the
 * error callback and leaves the task without subtasks.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 纯资源列表的下载项。
    /// </summary>
	internal class PureResourcesDownTask : CompositeTask
	{
        #region Members
        
        protected override object ResultData
        {
            get { return infos; }
        }
        /// <summary>
        /// Filled only by SubTask_OnFinishedCallback, in the order subtasks finish.
        /// </summary>
        protected List<ResourceInfo> infos = new List<ResourceInfo>();
        
        #endregion

        #region Constructor

        public PureResourcesDownTask(IVLabResContext context, ICollection<ModuleResourceData> resDatas,
                                        int timeOut, string storeDir,
                                        Action<float> progressCallback = null,
                                        Action<object> finishedCallback = null,
                                        Action<ErrorInfo> errorCallback = null)
			: base(context, progressCallback, finishedCallback, errorCallback)
		{
            // Each invalid case returns right after reporting, so only the first failing check
            // produces an error.
            if (resDatas == null || resDatas.Count == 0)
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The resDatas is invalid.");
                InvokeErrorCallback(errorInfo);
                return;
            }
            if (string.IsNullOrEmpty(storeDir))
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The storeDir is null or empty for pure resources down task.");
                InvokeErrorCallback(errorInfo);
                return;
            }

            foreach (ModuleResourceData resData in resDatas)
            {
                // Resources use the plain ResourceDownTask, which takes no extra flags, unlike the
                // Dep tasks in the other Pure list tasks.
                ResourceDownTask task = new ResourceDownTask(context, resData, timeOut, storeDir);
                AddTask(task);
            }
        }
        
        #endregion

        #region Override Methods

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Only ResourceInfo results are stored, while all results continue to the base.
            if (data is ResourceInfo)
            {
                infos.Add(data as ResourceInfo);
            }

            base.SubTask_OnFinishedCallback(data);
        }

        #endregion
    }
}
