/*
 * Downloads one experiment installation with its own package, batch downloads for each kind of
 * resource it depends on, and a language pack. The language-pack task is held back at first. When
 * the installation task finishes, its handler refreshes the installation info reported as this
 * task's result and then starts the language-pack task.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载实验安装和它依赖的资源的任务。
    /// </summary>
    class InstallationDepDownTask : ModuleDepDownTask
    {
        /// <summary>
        /// Dependency and language-pack results are appended into this installation info, which is
        /// what the finished callback receives.
        /// </summary>
        protected override ModuleResDepDownInfo DepDownInfo { get { return instInfo; } }

        protected InstallationInfo instInfo = new InstallationInfo();

        /// <summary>
        /// Same layout as the other dependency tasks: the main installation, its dependencies,
        /// then the language pack.
        /// </summary>
        public InstallationDepDownTask(IVLabResContext context, ModuleInstallationData instData, int timeOut, string storeDir, bool downDepRes = true, bool downLangPkg = true, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, progressCallback, finishedCallback, errorCallback)
        {
            // A null installation or an empty store directory fires the error callback and returns
            // with no subtasks added.
            if (instData == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, "The instData is null"));
                return;
            }

            // 主要安装下载任务
            if (string.IsNullOrEmpty(storeDir))
            {
                var msg = string.Format("The storeDir is null or empty, installation code is {0}", instData.Code);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, msg));
                return;
            }

            var mainInstTask = new InstallationDownTask(context, instData, timeOut, storeDir);
            mainInstTask.OnFinishedCallback += MainInstTask_OnFinishedCallback;
            AddTask(mainInstTask);

            // 依赖资源下载任务
            if (downDepRes && instData.ModuleData != null)
                AddDepDownTasks(instData.ModuleData.Dependencies, timeOut, storeDir);

            // 语言包下载任务
            if (downLangPkg)
                AddLangPkgDownTask(instData.Code, instData.OnlineVersion, timeOut, storeDir, false);
        }

        protected void MainInstTask_OnFinishedCallback(object data)
        {
            // Refreshing instInfo in place keeps the object that ResultData returns and that
            // AddDepDownInfo appends into; after that, the held-back language-pack task is
            // started.
            instInfo.Refresh(data as InstallationInfo);
            StartSubsequentTasks();
        }
    }
}
