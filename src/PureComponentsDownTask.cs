/*
 * Downloads a caller-supplied list of component records, one ComponentDepDownTask per record, and
 * collects their ComponentInfo results into infos, which callers receive. Invalid input is
 * rejected in the constructor through the error callback before any subtask is added, so such a
 * task holds nothing to run.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 纯部件列表的下载项。
    /// </summary>
	internal class PureComponentsDownTask : CompositeTask
	{
        #region Members
        
        protected override object ResultData
        {
            get { return infos; }
        }
        /// <summary>
        /// Results are added in the order subtasks finish, which may differ from the input order.
        /// </summary>
        protected List<ComponentInfo> infos = new List<ComponentInfo>();
        
        #endregion

        #region Constructor

        public PureComponentsDownTask(IVLabResContext context, ICollection<ModuleComponentData> cmpDatas,
                                        int timeOut, string storeDir,
                                        Action<float> progressCallback = null,
                                        Action<object> finishedCallback = null,
                                        Action<ErrorInfo> errorCallback = null)
			: base(context, progressCallback, finishedCallback, errorCallback)
		{
            // An empty list or a missing storeDir reports ParamsInvalid and returns early. The
            // storeDir check matters because each subtask builds its paths from it.
            if (cmpDatas == null || cmpDatas.Count == 0)
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The cmpDatas is invalid.");
                InvokeErrorCallback(errorInfo);
                return;
            }
            if (string.IsNullOrEmpty(storeDir))
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The storeDir is null or empty for pure components down task.");
                InvokeErrorCallback(errorInfo);
                return;
            }

            foreach (ModuleComponentData cmpData in cmpDatas)
            {
                // Here the flags are false, true, whereas ModuleResDownTask passes true, true to
                // the same task type.
                ComponentDepDownTask task = new ComponentDepDownTask(context, cmpData, timeOut, storeDir, false, true);
                AddTask(task);
            }
        }
        
        #endregion

        #region Override Methods

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Only ComponentInfo results are kept, but every result is still passed to the base.
            if (data is ComponentInfo)
            {
                infos.Add(data as ComponentInfo);
            }

            base.SubTask_OnFinishedCallback(data);
        }

        #endregion
    }
}
