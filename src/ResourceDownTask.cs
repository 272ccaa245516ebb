/*
 * Downloads and unpacks one resource package into storeDir + code + the platform suffix, and
 * reports a ResourceInfo that also carries the resource type and quality. CheckNeedDo requests the
 * work when the platform has no intact record, or when the version, release number or quality
 * differ between local and online. On completion the record is marked intact and meta-dirty.
 * Errors are prefixed with the resource code.
 */
using VLabPlatform;
using VLabInterface;

namespace VLabResource
{
    class ResourceDownTask : MndDownUnzipTask
    {
        protected override object ResultData { get { return resInfo; } }

        protected ResourceInfo resInfo = new ResourceInfo();


        public ResourceDownTask(IVLabResContext context, ModuleResourceData resData, int timeOut, string storeDir,
                                  System.Action<float> progressCallback = null,
                                  System.Action<object> finishedCallback = null,
                                  System.Action<ErrorInfo> errorCallback = null)
            : base(context, resData.ModuleData, timeOut,null, progressCallback, finishedCallback, errorCallback)
        {
            unZipDir = storeDir + resData.Code + PlatformHelper.PublishStandalone;
            resInfo = new ResourceInfo()
            {
                source = DownResSource.ReturnFromCache,
                resType = resData.ModuleData.ConcreteType,
                Quality = resData.ModuleData.Quality,
                code = resData.Code,
                version = resData.OnlineVersion,
                sourcePath = SaveFile,
                unpackDir = unZipDir,
            };

            
        }

        protected override bool CheckNeedDo()
        {
            ModuleResourceData res = context.PlatCore.GetResourceByCode(resInfo.code);
            if (res == null || !res.IsIntact)
                return true;

            if (!VersionHelper.CheckSameVersion(res.LocalVersion, res.OnlineVersion))
                return true;

            if (res.LocalReleaseNum != res.OnLineReleaseNum)
                return true;

            // Quality is compared as well, so a change in online quality alone triggers a new
            // download even at the same version and release.
            if (res.LocalQuality != res.OnLineQuality)
                return true;

            return false;
        }

        protected override void OnTaskFinished(object data)
        {
            ModuleResourceData resData = context.PlatCore.GetResourceByCode(resInfo.code);
            if (resData != null)
            {
                resData.IsMetaDirty = true;
                resData.IsIntact = true;
            }

            // The info keeps ReturnFromCache unless this handler runs.
            resInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(resInfo);
        }

        protected override void OnTaskError(ErrorInfo errorInfo)
        {
            errorInfo.errorMessage = string.Format("Down resource {0} is error: {1}", resInfo.code, errorInfo.errorMessage);
            base.OnTaskError(errorInfo);
        }

    }
}
