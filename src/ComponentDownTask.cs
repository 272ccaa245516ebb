/*
 * Downloads and unpacks one component package, then reports a ComponentInfo that says where the
 * package and its unpacked files live. The constructor fixes the unpack directory and fills the
 * info with cache as its source. CheckNeedDo then compares the platform's local record with its
 * online version and release number to decide whether a download happens at all. On success,
 * OnTaskFinished flags the local record as intact and meta-dirty and switches the info's source to
 * server before the base reports it. Errors get the component code added to their message.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 部件的下载项。
    /// </summary>
	internal class ComponentDownTask : MndDownUnzipTask
	{
        #region Members

        /// <summary>
        /// The base reports this object, so callers receive the cmpInfo built in the constructor
        /// whether the package was downloaded or was already present.
        /// </summary>
        protected override object ResultData
        {
            get { return cmpInfo; }
        }
        protected ComponentInfo cmpInfo = new ComponentInfo();
        
        #endregion

        #region Constructor

        /// <summary>
        /// The caller's callbacks are passed to base. The unpack directory is storeDir + code +
        /// PublishStandalone, so storeDir needs its own trailing separator.
        /// </summary>
        public ComponentDownTask(IVLabResContext context, ModuleComponentData cmpData, int timeOut, string storeDir,
                                Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                Action<ErrorInfo> errorCallback = null)
            : base(context, cmpData.ModuleData, timeOut, null, progressCallback, finishedCallback, errorCallback)
		{
            // The path is built by plain concatenation, so with storeDir "res/" and code "C01" the
            // result is "res/C01" followed by PublishStandalone.
            unZipDir = storeDir + cmpData.Code + PlatformHelper.PublishStandalone;
            // Source starts as ReturnFromCache, and that is the value callers see when CheckNeedDo
            // decides no download is needed. sourcePath copies SaveFile as it stands at this
            // point.
            cmpInfo = new ComponentInfo()
            {
                source = DownResSource.ReturnFromCache,
                code = cmpData.Code,
                version = cmpData.OnlineVersion,
                sourcePath = SaveFile,
                unpackDir = unZipDir
            };
		}
        
        #endregion

        #region Override Methods

        protected override bool CheckNeedDo()
        {
            // A download is needed when the local record is missing or incomplete, when the
            // versions differ, or when the release numbers differ. Example: equal versions with
            // local release 2 and online release 3 returns true.
            ModuleComponentData localCmpData = context.PlatCore.GetComponentByCode(cmpInfo.code);
            if (localCmpData == null || !localCmpData.IsIntact)  // 没有找到信息或信息不完整则需下载。
            {
                return true;
            }
            if (!VersionHelper.CheckSameVersion(localCmpData.LocalVersion, localCmpData.OnlineVersion))
            {
                return true;
            }
            return localCmpData.LocalReleaseNum != localCmpData.OnLineReleaseNum;
        }

        protected override void OnTaskFinished(object data)
        {
            // The local record is marked as complete with changed metadata. If the lookup returns
            // null, only the result info is updated.
            ModuleComponentData localCmpData = context.PlatCore.GetComponentByCode(cmpInfo.code);
            if (localCmpData != null)
            {
                localCmpData.IsMetaDirty = true;
                localCmpData.IsIntact = true;
            }

            cmpInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(cmpInfo);
        }

        protected override void OnTaskError(ErrorInfo errorInfo)
        {
            // The component code is put into the message so the shared error callback can tell
            // which component failed.
            errorInfo.errorMessage = string.Format("Down component {0} is error：{1}", cmpInfo.code, errorInfo.errorMessage);
            base.OnTaskError(errorInfo);
        }

        #endregion
    }
}
