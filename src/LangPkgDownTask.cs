/*
 * Downloads a module's language package and reports a LanguagePkgInfo, handing the transfer to a
 * proxy task chosen in the constructor. When isForDrug is set, the whole package is downloaded and
 * unpacked into the module's Language directory. Otherwise the package URL is fetched as a single
 * JSON file named after the configured language. Start skips the proxy when the expected file
 * already exists, and the control calls go to the proxy and mirror its result into this task's
 * state.
 */
using System;
using System.IO;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    class LangPkgDownTask : DownloadTask
    {
        protected virtual object ResultData { get { return langPkgInfo; } }

        protected LanguagePkgInfo langPkgInfo = new LanguagePkgInfo();
        protected string storeDir;
        protected bool isForDrug;
        protected ITask proxyTask;

        public LangPkgDownTask(IVLabResContext context,ModuleLanguagePkgData langPkgData,int timeOut,string storeDir,bool isForDrug=false,
                          System.Action<float> progressCallback = null,
                          System.Action<object> finishedCallback = null,
                          System.Action<ErrorInfo> errorCallback = null)
                          :base(context,progressCallback,finishedCallback,errorCallback)
        {
            Url = langPkgData.ModuleData.PackageUrl;
            TimeOut = timeOut;

            this.storeDir = storeDir;
            this.isForDrug = isForDrug;
            langPkgInfo = new LanguagePkgInfo()
            {
                source = DownResSource.ReturnFromCache,
                code = langPkgData.Code,
                language = langPkgData.LanguageCode,
            };

            if(isForDrug)
            {
                // For example, storeDir "D:/lab" and code "L1" give "D:/lab/L1" + the platform
                // suffix + "/Language/" as the unpack directory.
                string dir = string.Format("{0}/{1}{2}/{3}/", storeDir, langPkgData.Code, PlatformHelper.PublishStandalone, "Language");
                // The proxy calls back into this class's own handlers, so its progress, completion
                // and errors surface as this task's.
                var downFileTask = new MndDownUnzipTask(context,langPkgData.ModuleData, timeOut, dir, OnTaskProgress, OnTaskFinished, OnTaskError);
                langPkgInfo.sourcePath = downFileTask.SaveFile;
                proxyTask = downFileTask;
            }
            else
            {
                // 这里采用的是向动态Url再下载一次当前语言环境包的方式
                string lang = context.Config.LanguageCode;
                // The language is read here at construction, while CheckNeedDo reads it again at
                // Start; the two paths match only while that setting is unchanged.
                SaveFile = string.Format("{0}/{1}{2}/{3}/{4}.json", storeDir, langPkgData.Code, PlatformHelper.PublishStandalone,
                                           "Language", lang);
                var downLangFileTask = new MndDownFileTask(context, Url, timeOut,SaveFile,  null, OnTaskProgress, OnTaskFinished, OnTaskError);
                langPkgInfo.sourcePath = downLangFileTask.SaveFile;
                proxyTask = downLangFileTask;
            }
        }

        protected override bool CheckNeedDo()
        {
            // Both branches look under storeDir/code+suffix/. For drugs a helper locates the file;
            // for other modules the path is built directly as Language/<lang>.json.
            string moduleDir = string.Format("{0}/{1}{2}/", storeDir, langPkgInfo.code, PlatformHelper.PublishStandalone);

            string lang = context.Config.LanguageCode;
            string filePath = string.Empty; 
            if (isForDrug)
            {
                filePath = NMDrugLanguagePkgHelper.GetLanguagePkgFile(moduleDir, lang);
            }
            else
            {
                filePath = string.Format("{0}/{1}/{2}.json", moduleDir, "Language", lang);
            }
            if (!File.Exists(filePath))
                return true;

            return false;
        }

        protected virtual void OnTaskProgress(float progress)
        {
            InvokeProgressCallback(progress);
        }

        protected virtual void OnTaskFinished(object data)
        {
            // 更新数据的下载状态
            if (isForDrug)
            {
                // The proxy's result data is ignored. The reported result is always langPkgInfo,
                // after the matching platform record has been flagged meta-dirty.
                var drugData = context.PlatCore.GetDrugByCode(langPkgInfo.code);
                if (drugData != null)
                {
                    drugData.IsMetaDirty = true;
                }
            }
            else
            {
                var langData = context.PlatCore.GetLanguagePkg(langPkgInfo.code);
                if (langData != null)
                    langData.IsMetaDirty = true;
            }

            langPkgInfo.source = DownResSource.DownFromServer;
            InvokeFinishedCallback(langPkgInfo);
        }

        protected virtual void OnTaskError(ErrorInfo errorInfo)
        {
            errorInfo.errorMessage = string.Format("Down LangPkg {0}-{1} error：{2}", langPkgInfo.code, langPkgInfo.language, errorInfo.errorMessage);
            InvokeErrorCallback(errorInfo);
        }

        /// <summary>
        /// 开始
        /// </summary>
        /// <returns>如果成功则返回true，否则返回false。如果返回true，实际上有以下3中情况：下载任务直接开始了；
        /// 待下载的目标已经存在，直接返回了语言包信息；下载任务已经完成，直接返回了语言包信息；
        /// 对于返回true的后两种情况，将直接调用OnFinishedCallback方法，其数据为语言包信息</returns>
        public override bool Start()
        {
            if (State == TaskState.Working)
                return true;

            // When the file already exists, no proxy is started and the result still says it came
            // from cache.
            if (!CheckNeedDo())
            {
                InvokeProgressCallback(1);
                InvokeFinishedCallback(this.ResultData);
                return true;
            }

            bool hr = proxyTask.Start();
            // A proxy that finished or failed during Start has already set this task's state.
            if (hr && State != TaskState.Finished && State != TaskState.Error)
            {
                this.State = TaskState.Working;
            }
            return hr;
        }

        public override bool Block()
        {
            // Unlike Start, these go straight to the proxy with no state pre-check. A Finished
            // state is kept, so a late control call does not reopen a completed task.
            bool b = proxyTask.Block();
            if (b && State != TaskState.Finished)
            {
                this.State = TaskState.Block;
            }
            return b;
        }

        public override bool Pause()
        {
            bool b = proxyTask.Pause();
            if (b && State != TaskState.Finished)
            {
                this.State = TaskState.Pause;
            }
            return b;
        }

        public override bool Resume()
        {
            bool b = proxyTask.Resume();
            if (b && State != TaskState.Finished)
            {
                this.State = TaskState.Working;
            }
            return b;
        }

        public override bool Stop()
        {
            bool b = proxyTask.Stop();
            // Stop replaces any state, including Finished, whenever the proxy accepts it.
            if (b)
            {
                this.State = TaskState.Stop;
            }
            return b;
        }
    }
}
