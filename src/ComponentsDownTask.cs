/*
 * Turns a remote lookup of component data by code into parallel per-component downloads. When the
 * request task finishes, the response is checked against the requested codes. An empty answer
 * counts as success only if nothing was requested, and a short answer reports the missing codes as
 * an error. Otherwise one ComponentDepDownTask runs per returned component, and each finished
 * ComponentInfo is collected into the list returned as the result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载多个实验组件资源的任务。
    /// </summary>
    class ComponentsDownTask : ModuleRequestDownTask
    {
        protected List<ComponentInfo> infos = new List<ComponentInfo>();
        protected ICollection<string> requestCodes;

        protected override object ResultData { get { return infos; } }
        public ComponentsDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, int timeOut, string storeDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
        {
            this.requestCodes = requestCodes;
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            // A response of any other type casts to null and takes the empty-answer path.
            var cList = response as ICollection<ModuleComponentData>;

            if (cList == null || cList.Count == 0)
            {
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1);
                    InvokeFinishedCallback(ResultData);
                }
                else
                {
                    var no_requested_desc = GetNoRequestedDesc("Component", requestCodes);
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                }

                return;
            }

            // Only counts are compared. For example, codes {A, B, C} with answers for A and C
            // leave {B} in the error text, while as many answers as requested codes pass this
            // check whatever their codes.
            if (requestCodes != null && cList.Count < requestCodes.Count)
            {
                var noRequestedCodes = new List<string>(requestCodes);
                if (cList != null)
                {
                    // The returned codes come off a copy, so the caller's codes stay as given.
                    foreach (var cmpData in cList)
                        noRequestedCodes.Remove(cmpData.Code);
                }

                var no_requested_desc = GetNoRequestedDesc("Component", noRequestedCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                return;
            }

            var childTasks = new List<ITask>();
            foreach (var cmpData in cList)
            {
                // 处理完一个组件，就放入到子任务完成列表中
                var childTask = new ComponentDepDownTask(context, cmpData, timeOut, storeDir, true, true);
                childTasks.Add(childTask);
            }

            AddTasks(childTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Each ComponentDepDownTask finishes with its ComponentInfo, which is kept here; other
            // data still goes to the base handler.
            if (data is ComponentInfo)
                infos.Add(data as ComponentInfo);

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
