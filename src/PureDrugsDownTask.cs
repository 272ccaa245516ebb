/*
 * Downloads a caller-supplied list of drug records, one DrugDepDownTask per record, and gathers
 * each DrugResInfo into infos as the result. The constructor validates its input first. On a bad
 * list or a bad directory it raises ParamsInvalid through the error callback and adds no subtasks.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 纯药品列表的下载项。
    /// </summary>
	internal class PureDrugsDownTask : CompositeTask
	{
        #region Members
        
        protected override object ResultData
        {
            get { return infos; }
        }
        /// <summary>
        /// Results are filled in as subtasks complete, so their order follows finishing order
        /// rather than input order.
        /// </summary>
        protected List<DrugResInfo> infos = new List<DrugResInfo>();
        
        #endregion

        #region Constructor

        public PureDrugsDownTask(IVLabResContext context, ICollection<ModuleDrugData> drugDatas, int timeOut,
                                        string storeDir, Action<float> progressCallback = null, 
                                        Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
			: base(context, progressCallback, finishedCallback, errorCallback)
		{
            // Null and empty lists are rejected the same way, and the early return keeps the task
            // without subtasks.
            if (drugDatas == null || drugDatas.Count == 0)
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The drugDatas is null or empty for pure drug down task.");
                InvokeErrorCallback(errorInfo);
                return;
            }
            if (string.IsNullOrEmpty(storeDir))
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The storeDir is null or empty for pure drug down task.");
                InvokeErrorCallback(errorInfo);
                return;
            }

            foreach (ModuleDrugData drugData in drugDatas)
            {
                // Flags false, true match the other Pure list tasks and differ from
                // ModuleResDownTask's true, true.
                DrugDepDownTask task = new DrugDepDownTask(context, drugData, timeOut, storeDir, false, true);
                AddTask(task);
            }
        }
        
        #endregion

        #region Override Methods

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Non-drug results are not collected, but they still reach the base.
            if (data is DrugResInfo)
            {
                infos.Add(data as DrugResInfo);
            }

            base.SubTask_OnFinishedCallback(data);
        }

        #endregion
    }
}
