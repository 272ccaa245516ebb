/*
 * Downloads a caller-supplied list of equipment records by adding one EquipmentDepDownTask per
 * record. Each EquipmentInfo a subtask reports is collected into infos, which is the task's
 * result. A null or empty list, or an empty storeDir, is reported as ParamsInvalid from the
 * constructor, and no subtask is added in that case.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 纯器械列表的下载项。
    /// </summary>
	internal class PureEquipmentsDownTask : CompositeTask
	{
        #region Members
        
        protected override object ResultData
        {
            get { return infos; }
        }
        /// <summary>
        /// Infos accumulate as subtasks finish, in completion order.
        /// </summary>
        protected List<EquipmentInfo> infos = new List<EquipmentInfo>();
        
        #endregion

        #region Constructor
        public PureEquipmentsDownTask(IVLabResContext context, ICollection<ModuleEquipmentData> equipDatas,
                                        int timeOut, string storeDir,
                                        Action<float> progressCallback = null,
                                        Action<object> finishedCallback = null,
                                        Action<ErrorInfo> errorCallback = null)
			: base(context, progressCallback, finishedCallback, errorCallback)
		{
            // The list is checked before the directory, so when both are invalid only the list
            // error is reported.
            if (equipDatas == null || equipDatas.Count == 0)
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The equipDatas is invalid for pure equipments down task.");
                InvokeErrorCallback(errorInfo);
                return;
            }
            if (string.IsNullOrEmpty(storeDir))
            {
                ErrorInfo errorInfo = new ErrorInfo(ErrorCode.ParamsInvalid, "The storeDir is null or empty for pure equipments down task.");
                InvokeErrorCallback(errorInfo);
                return;
            }

            foreach (ModuleEquipmentData equipData in equipDatas)
            {
                // Each record gets its own subtask with flags false, true, all sharing the same
                // timeout and storeDir.
                EquipmentDepDownTask task = new EquipmentDepDownTask(context, equipData, timeOut, storeDir, false, true);
                AddTask(task);
            }
        }
        
        #endregion

        #region Override Methods

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Other result types pass straight to the base without being stored.
            if (data is EquipmentInfo)
            {
                infos.Add(data as EquipmentInfo);
            }

            base.SubTask_OnFinishedCallback(data);
        }

        #endregion
    }
}
