/*
 * Downloads experiment-type configs once their data has been fetched, in the same pattern as the
 * other batch tasks but accepting two response shapes. The request may answer with a typed
 * collection of ModuleConfigData or with a mixed object collection, which is flattened first;
 * ModuleDepDownTask builds the request as a CompositeTask of per-code lookups. The flattened list
 * is checked against the requested codes, one ConfigDownTask is started per config, and each
 * ConfigResInfo is collected as the result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载多个实验类型资源的任务。
    /// </summary>
    class ConfigsDownTask : ModuleRequestDownTask
    {
        protected List<ConfigResInfo> infos = new List<ConfigResInfo>();
        protected ICollection<string> requestCodes;

        protected override object ResultData { get { return infos; } }
        public ConfigsDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, int timeOut, string storeDir, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
        {
            this.requestCodes = requestCodes;
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            var cList = response as ICollection<ModuleConfigData>;

            // The ModuleConfigData items, and the items of each per-code answer list, are kept from a
            // mixed collection; other entries are dropped without an error.
            if (cList == null && response is ICollection<object>)
            {
                var os = response as ICollection<object>;
                cList = new List<ModuleConfigData>();
                // For example, [cfgA, [cfgB, cfgC], null] flattens to [cfgA, cfgB, cfgC]; a null
                // or any other kind of entry adds nothing.
                foreach (var o in os)
                {
                    if (o is ModuleConfigData)
                    {
                        cList.Add(o as ModuleConfigData);
                    } 
                    else if (o is ICollection<ModuleConfigData>)
                    {
                        foreach (var cfgData in o as ICollection<ModuleConfigData>)
                            cList.Add(cfgData);
                    }
                }
            }

            if (cList == null || cList.Count == 0)
            {
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1);
                    InvokeFinishedCallback(ResultData);
                }
                else
                {
                    var no_requested_desc = GetNoRequestedDesc("Config", requestCodes);
                    InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                }

                return;
            }

            // With three requested codes and two configs found, the two found codes are removed
            // from a copy, and the one code left is named in the error.
            if (requestCodes != null && cList.Count < requestCodes.Count)
            {
                var noRequestedCodes = new List<string>(requestCodes);
                if (cList != null)
                {
                    // The returned codes come off a copy, so the caller's codes stay as given.
                    foreach (var cfgData in cList)
                        noRequestedCodes.Remove(cfgData.Code);
                }

                var no_requested_desc = GetNoRequestedDesc("Config", noRequestedCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.RemoteResourceInvalid, no_requested_desc));
                return;
            }

            var childTasks = new List<ITask>();
            foreach (var cfgData in cList)
            {
                // Unlike components or drugs, a config gets no dependency or language-pack
                // download here.
                var childTask = new ConfigDownTask(context, cfgData, timeOut, storeDir);
                childTasks.Add(childTask);
            }

            AddTasks(childTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Only ConfigResInfo results go into the list; everything still reaches the base
            // handler.
            if (data is ConfigResInfo)
                infos.Add(data as ConfigResInfo);

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
