/*
 * Downloads one drug with its own package, batch downloads for each kind of resource it depends
 * on, and a language pack. The language-pack task waits until the drug task finishes. The finish
 * handler then refreshes the drug info reported as this task's result and starts the language-pack
 * task.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载药品和它依赖的资源的任务。
    /// </summary>
    class DrugDepDownTask : ModuleDepDownTask
    {
        protected override ModuleResDepDownInfo DepDownInfo { get { return drugInfo; } }

        protected DrugResInfo drugInfo = new DrugResInfo();

        public DrugDepDownTask(IVLabResContext context, ModuleDrugData drugData, int timeOut, string storeDir, bool downDepRes = true, bool downLangPkg = true, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, progressCallback, finishedCallback, errorCallback)
        {
            // A null drug or an empty store directory fires the error callback and returns with no
            // subtasks added.
            if (drugData == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, "The drugData is null."));
                return;
            }

            // 主要药品下载任务
            if (string.IsNullOrEmpty(storeDir))
            {
                var msg = string.Format("The storeDir is null or empty, code is {0}", drugData.Code);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, msg));
                return;
            }
            
            // The language-pack step below gets isForDrug true. That lets it write a language file
            // from platform drug metadata when no package is returned, and locate the file with
            // the drug-specific helper.
            var mainCmpTask = new DrugDownTask(context, drugData, timeOut, storeDir);
            mainCmpTask.OnFinishedCallback += MainCmpTask_OnFinishedCallback;
            AddTask(mainCmpTask);

            // 依赖资源下载任务
            if (downDepRes && drugData.ModuleData != null)
                AddDepDownTasks(drugData.ModuleData.Dependencies, timeOut, storeDir);

            // 语言包下载任务
            if (downLangPkg)
                AddLangPkgDownTask(drugData.Code, drugData.OnlineVersion, timeOut, storeDir, true);
        }

        protected void MainCmpTask_OnFinishedCallback(object data)
        {
            drugInfo.Refresh(data as DrugResInfo);
            StartSubsequentTasks();
        }
    }
}
