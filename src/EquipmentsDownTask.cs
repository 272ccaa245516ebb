/*
 * Turns a remote lookup of equipment data by code into parallel per-equipment downloads. When the
 * request task finishes, an empty answer counts as success only if no codes were requested, and
 * fewer answers than codes is an error naming the codes not returned. Otherwise one
 * EquipmentDepDownTask runs per item, with dependencies and language pack enabled, and each
 * finished EquipmentInfo is collected as the result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载多个实验设备资源的任务。
    /// </summary>
    class EquipmentsDownTask : ModuleRequestDownTask
    {
        protected List<EquipmentInfo> infos = new List<EquipmentInfo>();
        protected ICollection<string> requestCodes;

        protected override object ResultData { get { return infos; } }

        public EquipmentsDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, int timeOut, string storeDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
        {
            this.requestCodes = requestCodes;
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            // Any response that is not a collection of ModuleEquipmentData is treated as an empty
            // answer.
            var eList = response as ICollection<ModuleEquipmentData>;

            if (eList == null || eList.Count == 0)
            {
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1);
                    InvokeFinishedCallback(ResultData);
                }
                else
                {
                    var no_requested_desc = GetNoRequestedDesc("Equipment", requestCodes);
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                }

                return;
            }

            // Only counts are compared. Three codes with two returned items name the missing code,
            // while three returned items pass whatever their codes.
            if (requestCodes != null && eList.Count < requestCodes.Count)
            {
                if (eList != null)
                {
                    foreach (var equipData in eList)
                        requestCodes.Remove(equipData.Code);
                }

                var no_requested_desc = GetNoRequestedDesc("Equipment", requestCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                return;
            }

            var childTasks = new List<ITask>();
            foreach (var equipData in eList)
            {
                // 处理完一个设备，就放入到子任务完成列表中
                var childTask = new EquipmentDepDownTask(context, equipData, timeOut, storeDir, true, true);
                childTasks.Add(childTask);
            }

            AddTasks(childTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Each EquipmentDepDownTask finishes with its EquipmentInfo, and that is what is
            // collected here.
            if (data is EquipmentInfo)
                infos.Add(data as EquipmentInfo);

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
