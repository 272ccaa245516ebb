/*
 * Turns the result of a language-pack request task into one download subtask per returned pack and
 * collects each pack's LanguagePkgInfo into infos, which is the task result. When the request
 * finishes, the response is normalised to a collection and checked against the expected
 * requestItems. The task then either finishes at once, fails with the missing codes, or adds and
 * starts LangPkgDownTask subtasks. An optional delegate can replace the base's decision on whether
 * to run. The drug flag both tolerates an empty result and is passed to every subtask.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 语言包列表的下载项（根据请求结果获得各个语言包信息进行下载）。
    /// </summary>
	internal class LangPkgsDownTask : ModuleRequestDownTask
	{
        #region Members
        
        /// <summary>
        /// When true, an empty request result finishes the task instead of failing it, and the flag
        /// is forwarded to each LangPkgDownTask.
        /// </summary>
        protected bool isForDrug;
        /// <summary>
        /// When set, its return value alone decides whether the task runs. When null, the base
        /// decision applies.
        /// </summary>
        protected Func<bool> checkNeedDoFunc;
        /// <summary>
        /// Null or empty means no pack is expected, so an empty result counts as success.
        /// </summary>
        protected ICollection<LanguageResItem> requestItems;    // 要请求的列表。

        protected override object ResultData
        {
            get { return infos; }
        }
        protected List<LanguagePkgInfo> infos = new List<LanguagePkgInfo>();
        
        #endregion

        #region Constructor

        public LangPkgsDownTask(IVLabResContext context, ITask requestTask, ICollection<LanguageResItem> requestItems,
                                    int timeOut, string storeDir,
                                    Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                    Action<ErrorInfo> errorCallback = null)
			: base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
		{
            this.requestItems = requestItems;
		}

        /// <summary>
        /// This overload also sets the drug flag and the run check. The first overload leaves them
        /// false and null.
        /// </summary>
        public LangPkgsDownTask(IVLabResContext context, ITask requestTask, ICollection<LanguageResItem> requestItems,
                                    int timeOut, string storeDir, bool isForDrug, Func<bool> checkNeedDoFunc,
                                    Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                    Action<ErrorInfo> errorCallback = null)
            : base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
		{
            this.requestItems = requestItems;
            this.isForDrug = isForDrug;
            this.checkNeedDoFunc = checkNeedDoFunc;
		}
        
        #endregion

        #region Override Methods

        protected override bool CheckNeedDo()
        {
            if (checkNeedDoFunc != null)
            {
                return checkNeedDoFunc();
            }
            return base.CheckNeedDo();
        }

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            ICollection<ModuleLanguagePkgData> pkgDatas = null;
            // Both a single pack and a collection are accepted. Any other response leaves pkgDatas
            // null and is handled as an empty result.
            if (response is ModuleLanguagePkgData)
            {
                pkgDatas = new List<ModuleLanguagePkgData>() { response as ModuleLanguagePkgData };
            }
            else if (response is ICollection<ModuleLanguagePkgData>)
            {
                pkgDatas = response as ICollection<ModuleLanguagePkgData>;
            }
            
            if (pkgDatas == null || pkgDatas.Count == 0)  // 结果为空。
            {
                // 期望请求的列表也为空或null，表示即本身就无需请求语言包（一般非自定义语言包的语言码）。
                // A drug without a pack has had its language file written from its catalogue data.
                if (requestItems == null || requestItems.Count == 0 || isForDrug)
                {
                    // Progress is reported as full before finishing so listeners see completion
                    // even though no subtask ran. ResultData here is the still-empty infos list.
                    InvokeProgressCallback(1.0f);
                    InvokeFinishedCallback(ResultData);
                    return;
                }

                // Because pkgDatas is empty or null here, every requested item is listed as
                // missing.
                string desc = GetNoRequestedDesc(requestItems, pkgDatas);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceError, desc));
                return;
            }

            // Only the counts are compared: fewer returned packs than requested items fails, while
            // equal or more goes ahead. Example: 3 requested and 2 returned gives an error naming
            // the one code not returned.
            if (requestItems != null && pkgDatas.Count < requestItems.Count)
            {
                string desc = GetNoRequestedDesc(requestItems, pkgDatas);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceError, desc));
                return;
            }
            
            // 生成子任务。
            List<ITask> subTasks = new List<ITask>();
            foreach (ModuleLanguagePkgData pkgData in pkgDatas)
            {
                // Each returned pack gets its own subtask writing into storeDir. All subtasks are
                // registered before any of them starts.
                subTasks.Add(new LangPkgDownTask(context, pkgData, timeOut, storeDir, isForDrug));
            }
            AddTasks(subTasks);
            StartAllSubTasks();
        }
        
        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Results of any other type are not recorded but are still passed to the base.
            if (data is LanguagePkgInfo)
            {
                infos.Add(data as LanguagePkgInfo);
            }

            base.SubTask_OnFinishedCallback(data);
        }

        #endregion

        #region Privates

        /// <summary>
        /// Lists each requested item whose code is absent from the returned packs as
        /// "code-version", separated by two spaces. With requestedDatas null, every item is listed.
        /// Example: requested zh version 1 and en version 2, with only zh returned, gives "en-2  ".
        /// </summary>
        protected string GetNoRequestedDesc(ICollection<LanguageResItem> requestItem,
                                            ICollection<ModuleLanguagePkgData> requestedDatas)
        {
            List<string> coveredCodes = new List<string>();
            if (requestedDatas != null)
            {
                foreach (ModuleLanguagePkgData pkgData in requestedDatas)
                {
                    coveredCodes.Add(pkgData.Code);
                }
            }

            string desc = string.Empty;
            foreach (LanguageResItem item in requestItem)
            {
                if (!coveredCodes.Contains(item.code))
                {
                    desc += string.Format("{0}-{1}  ", item.code, item.version);
                }
            }
            return string.Format("The expected LanguagePkg info not requested: {0}", desc);
        }

        #endregion
    }
}
