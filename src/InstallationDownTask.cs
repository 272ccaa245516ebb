/*
 * Downloads and unpacks one installation package into storeDir + code + the platform suffix, and
 * reports an InstallationInfo. Unlike the equipment and resource tasks it has no local check, so
 * CheckNeedDo always requests the work. Errors are rewritten so that they name the installation
 * code.
 */
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    class InstallationDownTask : MndDownUnzipTask
    {
        protected override object ResultData { get { return instInfo; } }

        protected InstallationInfo instInfo = new InstallationInfo();


        public InstallationDownTask(IVLabResContext context, ModuleInstallationData instData, int timeOut, string storeDir, 
                                                  System.Action<float> progressCallback = null,
                                                  System.Action<object> finishedCallback = null,
                                                  System.Action<ErrorInfo> errorCallback = null)
                    : base(context, instData.ModuleData, timeOut,null, progressCallback, finishedCallback, errorCallback)
        {
            unZipDir = storeDir + instData.Code + PlatformHelper.PublishStandalone;
            // The info starts as returned-from-cache and switches to downloaded only in
            // OnTaskFinished.
            instInfo = new InstallationInfo()
            {
                source = DownResSource.ReturnFromCache,
                code = instData.Code,
                version = instData.OnlineVersion,
                sourcePath = SaveFile,
                unpackDir = unZipDir,
            };
        }

        protected override bool CheckNeedDo()
        {
            return true;
        }

        protected override void OnTaskFinished(object data)
        {
            instInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(instInfo);
        }

        protected override void OnTaskError(ErrorInfo errorInfo)
        {
            errorInfo.errorMessage = string.Format("Down installation {0} is error: {1}", instInfo.code, errorInfo.errorMessage);
            base.OnTaskError(errorInfo);
        }
    }
}
