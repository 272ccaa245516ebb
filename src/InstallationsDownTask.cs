/*
 * Turns a remote lookup of installation data by code into parallel per-installation downloads.
 * When the request task finishes, an empty answer counts as success only if no codes were
 * requested, and fewer answers than codes is an error naming the missing codes. Otherwise one
 * InstallationDepDownTask runs per installation, and each finished InstallationInfo is collected
 * as the result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载多个实验安装资源的任务。
    /// </summary>
    class InstallationsDownTask : ModuleRequestDownTask
    {
        protected List<InstallationInfo> infos = new List<InstallationInfo>();
        protected ICollection<string> requestCodes;

        protected override object ResultData { get { return infos; } }

        public InstallationsDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, int timeOut, string storeDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
        {
            this.requestCodes = requestCodes;
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            // A response of any other type casts to null and is handled as an empty answer.
            var iList = response as ICollection<ModuleInstallationData>;

            if (iList == null || iList.Count == 0)
            {
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1);
                    InvokeFinishedCallback(ResultData);
                }
                else
                {
                    var no_requested_desc = GetNoRequestedDesc("Installation", requestCodes);
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                }

                return;
            }

            // For example, codes {I1, I2, I3} with I1 and I3 returned are removed from a copy,
            // leaving {I2} in the error text; only counts decide whether this branch runs.
            if (requestCodes != null && iList.Count < requestCodes.Count)
            {
                var noRequestedCodes = new List<string>(requestCodes);
                if (iList != null)
                {
                    foreach (var installData in iList)
                        noRequestedCodes.Remove(installData.Code);
                }

                var no_requested_desc = GetNoRequestedDesc("Installation", noRequestedCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                return;
            }

            var childTasks = new List<ITask>();
            foreach (var instData in iList)
            {
                // 处理完一个实验安装资源之后，就放入到子任务完成列表中
                var childTask = new InstallationDepDownTask(context, instData, timeOut, storeDir, true, true);
                childTasks.Add(childTask);
            }

            AddTasks(childTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Each InstallationDepDownTask finishes with its InstallationInfo, the only type kept
            // here.
            if (data is InstallationInfo)
                infos.Add(data as InstallationInfo);

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
