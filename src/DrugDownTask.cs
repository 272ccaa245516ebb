/*
 * Downloads and unpacks one drug package and reports a DrugResInfo for it. The constructor works
 * out the unpack directory and pre-fills the info as a cache result. CheckNeedDo uses the
 * platform's local drug record to skip the download when that record is complete and its version
 * and release number match the online ones. Completion marks the local record as intact and
 * meta-dirty and flips the source to server. Failures carry the drug code in their message.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 药品的下载项。
    /// </summary>
	internal class DrugDownTask : MndDownUnzipTask
	{
        #region Members
        
        /// <summary>
        /// Callers receive this drugInfo as the task result in both the cached case and the
        /// downloaded case.
        /// </summary>
        protected override object ResultData
        {
            get { return drugInfo; }
        }
        protected DrugResInfo drugInfo = new DrugResInfo();
        
        #endregion

        #region Constructor

        /// <summary>
        /// The callbacks are forwarded to base. The unpack directory is storeDir + code +
        /// PublishStandalone with no separator added.
        /// </summary>
        public DrugDownTask(IVLabResContext context, ModuleDrugData drugData, int timeOut, string storeDir,
                                Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                Action<ErrorInfo> errorCallback = null)
            : base(context, drugData.ModuleData, timeOut, null, progressCallback, finishedCallback, errorCallback)
		{
            // Example: storeDir "drug/" and code "D7" give "drug/D7" followed by
            // PublishStandalone.
            unZipDir = storeDir + drugData.Code + PlatformHelper.PublishStandalone;
            // The info is complete before any work starts, so a skipped download reports it
            // unchanged with source ReturnFromCache.
            drugInfo = new DrugResInfo()
            {
                source = DownResSource.ReturnFromCache,
                code = drugData.Code,
                version = drugData.OnlineVersion,
                sourcePath = SaveFile,
                unpackDir = unZipDir
            };
		}
        
        #endregion

        #region Override Methods

        protected override bool CheckNeedDo()
        {
            // True on a missing or incomplete record, a version mismatch, or a release-number
            // mismatch. False only when everything matches.
            ModuleDrugData localDrugData = context.PlatCore.GetDrugByCode(drugInfo.code);
            if (localDrugData == null || !localDrugData.IsIntact)  // 没有找到信息或信息不完整则需下载。
            {
                return true;
            }
            if (!VersionHelper.CheckSameVersion(localDrugData.LocalVersion, localDrugData.OnlineVersion))
            {
                return true;
            }
            return localDrugData.LocalReleaseNum != localDrugData.OnLineReleaseNum;
        }

        protected override void OnTaskFinished(object data)
        {
            // Updating the local record lets later checks see the package as complete. A null
            // lookup simply leaves that step out.
            ModuleDrugData localDrugData = context.PlatCore.GetDrugByCode(drugInfo.code);
            if (localDrugData != null)
            {
                localDrugData.IsMetaDirty = true;
                localDrugData.IsIntact = true;
            }

            drugInfo.source = DownResSource.DownFromServer;
            base.OnTaskFinished(drugInfo);
        }

        protected override void OnTaskError(ErrorInfo errorInfo)
        {
            // The drug code is inserted ahead of the original error text before the base passes
            // the error on.
            errorInfo.errorMessage = string.Format("下载药品{0}发生错误：{1}", drugInfo.code, errorInfo.errorMessage);
            base.OnTaskError(errorInfo);
        }

        #endregion
    }
}
