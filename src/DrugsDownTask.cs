/*
 * Turns a remote lookup of drug data by code into parallel per-drug downloads. When the request
 * task finishes, an empty answer counts as success only if no codes were requested, and fewer
 * answers than codes is an error naming the missing codes. Otherwise one DrugDepDownTask runs per
 * drug, with dependencies and language pack enabled, and each finished DrugResInfo is collected as
 * the result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载多个药品资源的任务。
    /// </summary>
    class DrugsDownTask : ModuleRequestDownTask
    {
        protected List<DrugResInfo> infos = new List<DrugResInfo>();
        protected ICollection<string> requestCodes;

        protected override object ResultData { get { return infos; } }
        public DrugsDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, int timeOut, string storeDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
        {
            this.requestCodes = requestCodes;
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            // Unlike the other batch tasks, the response must be a List<ModuleDrugData> (or a type
            // derived from it); any other collection type casts to null and is treated as an empty
            // answer.
            var dList = response as List<ModuleDrugData>;

            if (dList == null || dList.Count == 0)
            {
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1);
                    InvokeFinishedCallback(ResultData);
                }
                else
                {
                    var no_requested_desc = GetNoRequestedDesc("Drug", requestCodes);
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                }

                return;
            }

            // For example, codes {D1, D2} with only D2 returned leave D1 in the error description.
            if (requestCodes != null && dList.Count < requestCodes.Count)
            {
                var noRequestedCodes = new List<string>(requestCodes);
                if (dList != null)
                {
                    // The returned codes come off a copy, so the caller's codes stay as given.
                    foreach (var drugData in dList)
                        noRequestedCodes.Remove(drugData.Code);
                }

                var no_requested_desc = GetNoRequestedDesc("Drug", noRequestedCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                return;
            }

            var childTasks = new List<ITask>();
            foreach (var drugData in dList)
            {
                // 处理完一个药品，就放入到子任务完成列表中
                var childTask = new DrugDepDownTask(context, drugData, timeOut, storeDir, true, true);
                childTasks.Add(childTask);
            }

            AddTasks(childTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Each DrugDepDownTask finishes with its DrugResInfo, which is what is picked up here.
            if(data is DrugResInfo)
                infos.Add(data as DrugResInfo);

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
