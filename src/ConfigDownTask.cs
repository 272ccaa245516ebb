/*
 * Downloads and unpacks one configuration package and reports a ConfigResInfo for it. The
 * constructor derives the unpack directory and prepares the info as a cache hit. CheckNeedDo looks
 * up the platform's local config record and asks for a download only when that record is missing,
 * incomplete, or behind in version or release number. A finished download marks the local record
 * as intact and its metadata as dirty, and changes the reported source to server. Error messages
 * are prefixed with the config code.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 配置的下载项。
    /// </summary>
	internal class ConfigDownTask : MndDownUnzipTask
	{
        #region Members
        
        /// <summary>
        /// Whatever the base reports as the result is this configInfo, filled in by the constructor
        /// and updated on finish.
        /// </summary>
        protected override object ResultData
        {
            get { return configInfo; }
        }
        protected ConfigResInfo configInfo = new ConfigResInfo();
        
        #endregion

        #region Constructor

        /// <summary>
        /// The callbacks are forwarded to base. The unpack directory is formed by plain string
        /// concatenation of storeDir, code and PublishStandalone.
        /// </summary>
        public ConfigDownTask(IVLabResContext context, ModuleConfigData configData, int timeOut, string storeDir,
                                Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                Action<ErrorInfo> errorCallback = null)
            : base(context, configData.ModuleData, timeOut, null, progressCallback, finishedCallback, errorCallback)
		{
            // With storeDir "cfg/" and code "K1" the unpack directory is "cfg/K1" plus
            // PublishStandalone, because no separator is inserted.
            unZipDir = storeDir + configData.Code + PlatformHelper.PublishStandalone;
            // ReturnFromCache is the default, so a skipped download still yields a complete info
            // that points at SaveFile and the unpack directory.
            configInfo = new ConfigResInfo()
            {
                source = DownResSource.ReturnFromCache,
                code = configData.Code,
                version = configData.OnlineVersion,
                sourcePath = SaveFile,
                unpackDir = unZipDir
            };
		}
        
        #endregion

        #region Override Methods

        protected override bool CheckNeedDo()
        {
            // Only a complete local record whose version and release number both match the online
            // ones is left as it is. Any single mismatch triggers a download.
            ModuleConfigData localConfigData = context.PlatCore.GetConfigByCode(configInfo.code);
            if (localConfigData == null || !localConfigData.IsIntact)  // 没有找到信息或信息不完整则需下载。
            {
                return true;
            }
            if (!VersionHelper.CheckSameVersion(localConfigData.LocalVersion, localConfigData.OnlineVersion))
            {
                return true;
            }
            return localConfigData.LocalReleaseNum != localConfigData.OnLineReleaseNum;
        }

        protected override void OnTaskFinished(object data)
        {
            // A null lookup skips the record update, but the result info is still marked as
            // downloaded and passed on.
            ModuleConfigData localConfigData = context.PlatCore.GetConfigByCode(configInfo.code);
            if (localConfigData != null)
            {
                localConfigData.IsMetaDirty = true;
                localConfigData.IsIntact = true;
            }

            configInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(configInfo);
        }

        protected override void OnTaskError(ErrorInfo errorInfo)
        {
            // The original message is kept after the config code so the underlying cause is not
            // lost.
            errorInfo.errorMessage = string.Format("Down config {0} is error: {1}", configInfo.code, errorInfo.errorMessage);
            base.OnTaskError(errorInfo);
        }

        #endregion
    }
}
