/*
 * Takes a combined module-resources response and fans it out into typed download subtasks, one for
 * each component, equipment, drug, installation, config and resource entry it contains. Codes seen
 * in the response are tracked. If the response holds fewer entries than requestCodes, the task
 * fails with the missing codes instead of downloading. An absent response finishes immediately
 * only when nothing was requested. As subtasks finish, their typed info objects are appended to
 * resDownInfo, which is the task's result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 原始试验资源的下载项（根据独立请求结果进行下载）
    /// </summary>
    internal class ModuleResDownTask : ModuleRequestDownTask
	{
        #region Members
        
        /// <summary>
        /// Null or empty means a missing response is not treated as an error.
        /// </summary>
        protected ICollection<string> requestCodes;         // 要请求的列表。

        /// <summary>
        /// Callers receive the shared resDownInfo, which fills up as subtasks report.
        /// </summary>
        protected override object ResultData
        {
            get { return resDownInfo; }
        }
        protected ModuleDepResDownInfo resDownInfo = new ModuleDepResDownInfo();

        #endregion

        #region Constructor
        
        public ModuleResDownTask(IVLabResContext context, ITask requestTask, ICollection<string> requestCodes,
                                    int timeOut, string storeDir,
                                    Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                    Action<ErrorInfo> errorCallback = null)
			: base(context, requestTask, timeOut, storeDir, progressCallback, finishedCallback, errorCallback)
		{
            this.requestCodes = requestCodes;
		}

        #endregion

        #region Override Methods

        protected override void RequestTask_OnFinishedCallback(object response)
        {
            // Any response that is not ModuleResourcesData, including null, is handled as empty.
            ModuleResourcesData resData = response as ModuleResourcesData;
            if (resData == null)  // 结果为空。
            {
                // 期望请求的列表也为空或null，表示即本身就无需请求原始试验资源（一般是自定义的试验ID）。
                if (requestCodes == null || requestCodes.Count == 0)
                {
                    InvokeProgressCallback(1.0f);
                    InvokeFinishedCallback(ResultData);
                    return;
                }

                // Every requested code is named here, since nothing came back to cover any of
                // them.
                string desc = GetNoRequestedDesc("ModuleRes", requestCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceError, desc));
                return;
            }

            // existCodes gathers every code in the response across all six kinds, so uncovered
            // codes can be named if the count check fails.
            List<string> existCodes = new List<string>();
            List<ITask> subTasks = new List<ITask>();

            if (resData.cmpDatas != null)
            {
                foreach (ModuleComponentData cmpData in resData.cmpDatas)
                {
                    existCodes.Add(cmpData.Code);
                    // Components, equipment, drugs and installations use the Dep task variants
                    // with both flags true. Configs and resources use the plain ConfigDownTask and
                    // ResourceDownTask.
                    subTasks.Add(new ComponentDepDownTask(context, cmpData, timeOut, storeDir, true, true));
                }
            }
            if (resData.equipDatas != null)
            {
                foreach (ModuleEquipmentData equipData in resData.equipDatas)
                {
                    existCodes.Add(equipData.Code);
                    subTasks.Add(new EquipmentDepDownTask(context, equipData, timeOut, storeDir, true, true));
                }
            }
            if (resData.drugDatas != null)
            {
                foreach (ModuleDrugData drugData in resData.drugDatas)
                {
                    existCodes.Add(drugData.Code);
                    subTasks.Add(new DrugDepDownTask(context, drugData, timeOut, storeDir, true, true));
                }
            }
            if (resData.instDatas != null)
            {
                foreach (ModuleInstallationData moduleData in resData.instDatas)
                {
                    existCodes.Add(moduleData.Code);
                    subTasks.Add(new InstallationDepDownTask(context, moduleData, timeOut, storeDir, true, true));
                }
            }
            if (resData.configDatas != null)
            {
                foreach (ModuleConfigData configData in resData.configDatas)
                {
                    existCodes.Add(configData.Code);
                    // Config entries take no extra flags and unpack under storeDir like the other
                    // entries.
                    subTasks.Add(new ConfigDownTask(context, configData, timeOut, storeDir));
                }
            }
            if (resData.resDatas != null)
            {
                foreach (ModuleResourceData rData in resData.resDatas)
                {
                    existCodes.Add(rData.Code);
                    subTasks.Add(new ResourceDownTask(context, rData, timeOut, storeDir));
                }
            }

            // 最终是否有未覆盖到的请求结果。
            if (requestCodes != null && subTasks.Count < requestCodes.Count)
            {
                // The check above compares counts only. With 4 codes requested and 3 entries
                // returned, this loop collects the code missing from existCodes, and the task
                // fails without starting any subtask.
                string uncoverCodes = string.Empty;
                foreach (string code in requestCodes)
                {
                    if (!existCodes.Contains(code))
                    {
                        uncoverCodes += string.Format("{0}  ", code);
                    }
                }

                string desc = string.Format("The expected ModuleRes info not requested: {0}", uncoverCodes);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ResourceError, desc));
                return;
            }
            
            // Reached only when requestCodes is null or empty and the response held no entries.
            // The task finishes at full progress with an empty resDownInfo.
            if (subTasks.Count == 0)
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return;
            }

            // Subtasks are registered as a batch and then started together.
            AddTasks(subTasks);
            StartAllSubTasks();
        }

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Each typed info is wrapped in a one-element list because AppendInfos is called with
            // lists. Unmatched types are not recorded, but every result still goes to the base.
            if (data is ComponentInfo)
            {
                resDownInfo.AppendInfos(new List<ComponentInfo>() { data as ComponentInfo });
            }
            else if (data is EquipmentInfo)
            {
                resDownInfo.AppendInfos(new List<EquipmentInfo>() { data as EquipmentInfo });
            }
            else if (data is DrugResInfo)
            {
                resDownInfo.AppendInfos(new List<DrugResInfo>() { data as DrugResInfo });
            }
            else if (data is InstallationInfo)
            {
                resDownInfo.AppendInfos(new List<InstallationInfo>() { data as InstallationInfo });
            }
            else if (data is ConfigResInfo)
            {
                resDownInfo.AppendInfos(new List<ConfigResInfo>() { data as ConfigResInfo });
            }
            else if (data is ResourceInfo)
            {
                resDownInfo.AppendInfos(new List<ResourceInfo>() { data as ResourceInfo });
            }

            base.SubTask_OnFinishedCallback(data);
        }

        #endregion
    }
}
