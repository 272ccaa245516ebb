/*
 * Turns the result of a resource request task into one ResourceDownTask per returned resource and
 * collects each ResourceInfo into infos as the result. When the request finishes, the response is
 * copied into a list and checked against requestItems. The task then finishes at once when nothing
 * was expected, fails with the uncovered codes when fewer resources came back than were requested,
 * or adds and starts the download subtasks. Requests can be described either as items with
 * versions or as bare codes.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 资源列表的下载项（根据请求结果获得各个资源信息进行下载）。
    /// </summary>
    internal class ResourcesDownTask : ModuleRequestDownTask
	{
        #region Members
        
        /// <summary>
        /// Null or empty means an empty response is a success rather than an error.
        /// </summary>
        protected ICollection<ResourceResItem> requestItems;    // 要请求的列表。

        protected override object ResultData
        {
            get { return infos; }
        }
        protected List<ResourceInfo> infos = new List<ResourceInfo>();
        
        #endregion

        #region Constructor

        public ResourcesDownTask(IVLabResContext context, ITask requestTask, ICollection<ResourceResItem> requestItems,
                                    int timeOut, string storeDir,
                                    Action<float> progressCallback = null,Action<object> finishedCallback = null,
                                    Action<ErrorInfo> errorCallback = null)
			: base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
		{
            this.requestItems = requestItems;
		}

        /// <summary>
        /// Each code is wrapped in a ResourceResItem with an empty version, so error descriptions
        /// show entries as "code-". requestCodes must be non-null because the loop enumerates it.
        /// </summary>
        public ResourcesDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes, 
                                    int timeOut, string storeDir,
                                    Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                    Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
		{
            requestItems = new List<ResourceResItem>();
            foreach (string code in requestCodes)
            {
                requestItems.Add(new ResourceResItem(code, string.Empty));
            }
		}
        
        #endregion

        #region Override Methods

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            // A single resource and a collection are both copied into a fresh list. Any other
            // response leaves the list empty.
            List<ModuleResourceData> resDatas = new List<ModuleResourceData>();
            if (response is ModuleResourceData)
            {
                resDatas.Add(response as ModuleResourceData);
            }
            else if (response is ICollection<ModuleResourceData>)
            {
                resDatas.AddRange(response as ICollection<ModuleResourceData>);
            }
            
            if (resDatas == null || resDatas.Count == 0)  // 结果为空。
            {
                // 期望请求的列表也为空或null，表示即本身就无需请求资源（一般预制件则没有与实验相关资源，或自定义的实验资源ID）。
                if (requestItems == null || requestItems.Count == 0)
                {
                    // Progress is reported as full before finishing, and the result is the
                    // still-empty infos list.
                    InvokeProgressCallback(1.0f);
                    InvokeFinishedCallback(ResultData);
                    return;
                }

                string desc = GetNoRequestedDesc(requestItems, resDatas);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceError, desc));
                return;
            }

            // Only counts are compared. Example: 4 items requested and 3 resources returned fails
            // with the one missing code, while 4 or more returned proceeds.
            if (requestItems != null && resDatas.Count < requestItems.Count)
            {
                string desc = GetNoRequestedDesc(requestItems, resDatas);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceError, desc));
                return;
            }
            
            // 生成子任务。
            List<ITask> subTasks = new List<ITask>();
            foreach (ModuleResourceData resData in resDatas)
            {
                // Each returned resource gets its own subtask writing under storeDir. All subtasks
                // are added before any is started.
                subTasks.Add(new ResourceDownTask(context, resData, timeOut, storeDir));
            }
            AddTasks(subTasks);
            StartAllSubTasks();
        }
        
        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Other result types are passed to the base without being recorded.
            if (data is ResourceInfo)
            {
                infos.Add(data as ResourceInfo);
            }
            
            base.SubTask_OnFinishedCallback(data);
        }

        #endregion

        #region Privates

        /// <summary>
        /// Lists each requested item whose code is missing from the returned resources as
        /// "code-version", separated by two spaces. Example: items R1 and R2 with only R1 returned
        /// gives "R2-" followed by R2's version.
        /// </summary>
        protected string GetNoRequestedDesc(ICollection<ResourceResItem> requestItem,
                                            ICollection<ModuleResourceData> requestedDatas)
        {
            List<string> coveredCodes = new List<string>();
            if (requestedDatas != null)
            {
                foreach (ModuleResourceData resData in requestedDatas)
                {
                    coveredCodes.Add(resData.Code);
                }
            }

            string desc = string.Empty;
            foreach (ResourceResItem item in requestItems)
            {
                if (!coveredCodes.Contains(item.code))
                {
                    desc += string.Format("{0}-{1}  ", item.code, item.version);
                }
            }
            return string.Format("The expected resources info not requested: {0}", desc);
        }

        #endregion
    }
}
