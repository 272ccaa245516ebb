/*
 * Builds a composite request from loose resource codes and drug codes without knowing each code's
 * type in advance, then merges the typed results into one ModuleResourcesData. The constructor
 * asks the equipment registry to infer whether each code is a component or equipment, and queues
 * the matching request subtask. Codes it cannot classify are requested both as components and as
 * equipment, so whichever kind recognises them returns data. Drug codes go to a single drug
 * request. As subtasks finish, each typed collection is appended into resData, which is the
 * result.
 */
using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 组合请求任务：根据请求的资源模块CODE来请求，不下载具体的资源（不知道它属于哪个类型。如自动下载各种资源）。
    /// </summary>
	internal class ModuleResRequestTask : CompositeTask
	{
        protected override object ResultData
        {
            get { return resData; }
        }
        /// <summary>
        /// A single accumulator is filled from every subtask's result, and this same instance is
        /// returned.
        /// </summary>
        protected ModuleResourcesData resData = new ModuleResourcesData();

        public ModuleResRequestTask(IVLabResContext context, int priorityLevel, PeerPriority priority, int timeOut,
                                    ICollection<string> resCodes, ICollection<string> drugCodes,
                                    Action<float> progressCallback = null, Action<object> finishedCallback = null,
                                    Action<ErrorInfo> errorCallback = null)
			: base(context, progressCallback, finishedCallback, errorCallback)
		{
            if (resCodes != null && resCodes.Count > 0)
            {
                List<string> infCmps = new List<string>();
                List<string> infEquips = new List<string>();
                List<string> noInfCodes = new List<string>();
                foreach (string code in resCodes)
                {
                    // Component inference is checked first, so a code that both inferences accept
                    // is requested only as a component.
                    if (context.EquipRegistry.InferIsComponent(code))
                    {
                        infCmps.Add(code);
                    }
                    else if (context.EquipRegistry.InferIsEquipment(code))
                    {
                        infEquips.Add(code);
                    }
                    else
                    {
                        noInfCodes.Add(code);
                    }
                }
                if (infCmps.Count > 0)
                {
                    ITask cmpTask = ModuleComponentRequestTask.RequestComponentsByCodes(context, priorityLevel,
                        priority, timeOut, infCmps);
                    AddTask(cmpTask);
                }
                if (infEquips.Count > 0)
                {
                    ITask equipTask = ModuleEquipmentRequestTask.RequestEquipmentsByCodes(context,
                        priorityLevel, priority, timeOut, infEquips);
                    AddTask(equipTask);
                }
                if (noInfCodes.Count > 0)
                {
                    // The same unclassified list is sent to both request kinds, so up to two
                    // subtasks cover these codes.
                    ITask infCmpTask = ModuleComponentRequestTask.RequestComponentsByCodes(context,
                        priorityLevel, priority, timeOut, noInfCodes);
                    AddTask(infCmpTask);
                    ITask infEquipTask = ModuleEquipmentRequestTask.RequestEquipmentsByCodes(context,
                        priorityLevel, priority, timeOut, noInfCodes);
                    AddTask(infEquipTask);
                }
            }
            if (drugCodes != null && drugCodes.Count > 0)
            {
                // All drug codes go into one request task without any classification.
                ITask drugTask = ModuleDrugRequestTask.RequestDrugsByCodes(context, priorityLevel, priority,
                    timeOut, drugCodes);
                AddTask(drugTask);
            }

            // With no codes of either kind no subtask exists, so the error callback fires from
            // inside the constructor and the task is left empty.
            if (tasks.Count == 0)
            {
                this.InvokeErrorCallback(new ErrorInfo(ErrorCode.ParamsInvalid, "The resCodes and drugCodes are null or empty."));
            }
		}

        protected override void SubTask_OnFinishedCallback(object data)
        {
            // Each typed collection is appended through its own overload. Results of any other
            // type are skipped but still forwarded to the base.
            if (data is ICollection<ModuleComponentData>)
            {
                resData.AppendDatas(data as ICollection<ModuleComponentData>);
            }
            else if (data is ICollection<ModuleEquipmentData>)
            {
                resData.AppendDatas(data as ICollection<ModuleEquipmentData>);
            }
            else if (data is ICollection<ModuleDrugData>)
            {
                resData.AppendDatas(data as ICollection<ModuleDrugData>);
            }
            else if (data is ICollection<ModuleInstallationData>)
            {
                resData.AppendDatas(data as ICollection<ModuleInstallationData>);
            }
            else if (data is ICollection<ModuleConfigData>)
            {
                resData.AppendDatas(data as ICollection<ModuleConfigData>);
            }
            else if (data is ICollection<ModuleResourceData>)
            {
                resData.AppendDatas(data as ICollection<ModuleResourceData>);
            }

            base.SubTask_OnFinishedCallback(data);
        }
    }
}
