/*
 * Downloads one experiment component together with everything it needs: the component's own
 * package, one batch task per kind of resource it depends on, and its language pack. The
 * language-pack task is held back at first. When the main component task finishes, its handler
 * refreshes the info object this task reports as its result and then starts the held-back task.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载实验组件和它依赖的资源的任务。
    /// </summary>
    class ComponentDepDownTask : ModuleDepDownTask
    {
        /// <summary>
        /// The component info also serves as the dependency container, so dependency results that
        /// ModuleDepDownTask appends land in the same object the finished callback receives.
        /// </summary>
        protected override ModuleResDepDownInfo DepDownInfo { get { return cmpInfo; } }

        protected ComponentInfo cmpInfo = new ComponentInfo();

        public ComponentDepDownTask(IVLabResContext context, ModuleComponentData cmpData, int timeOut, string storeDir, bool downDepRes = true, bool downLangPkg = true, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, progressCallback, finishedCallback, errorCallback)
        {
            // A null component or an empty store directory fires the error callback and returns
            // before any subtask is added.
            if (cmpData == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, "The cmpData is null."));
                return;
            }

            // 主要组件下载任务
            if (string.IsNullOrEmpty(storeDir))
            {
                var msg = string.Format("The storeDir is null or empty, component code is {0}", cmpData.Code);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, msg));
                return;
            }

            var mainCmpTask = new ComponentDownTask(context, cmpData, timeOut, storeDir);
            mainCmpTask.OnFinishedCallback += MainCmpTask_OnFinishedCallback;
            AddTask(mainCmpTask);

            // 依赖资源下载任务
            if (downDepRes && cmpData.ModuleData != null)
                AddDepDownTasks(cmpData.ModuleData.Dependencies, timeOut, storeDir);

            // 语言包下载任务
            if(downLangPkg)
                AddLangPkgDownTask(cmpData.Code, cmpData.OnlineVersion, timeOut, storeDir, false);
        }

        protected void MainCmpTask_OnFinishedCallback(object data)
        {
            cmpInfo.Refresh(data as ComponentInfo);
            StartSubsequentTasks();
        }
    }
}
