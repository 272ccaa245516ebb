/*
 * Downloads one piece of equipment with its own package, batch downloads for each kind of resource
 * it depends on, and a language pack. The language-pack task is held back at first. When the main
 * equipment task finishes, its handler refreshes the equipment info reported as this task's result
 * and then starts the language-pack task.
 */
using System;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    /// <summary>
    /// 下载设备和它依赖的资源的任务。
    /// </summary>
    class EquipmentDepDownTask : ModuleDepDownTask
    {
        /// <summary>
        /// Dependency and language-pack results are appended into this same equipment info, which
        /// is also what the finished callback receives.
        /// </summary>
        protected override ModuleResDepDownInfo DepDownInfo { get { return equipInfo; } }

        protected EquipmentInfo equipInfo = new EquipmentInfo();

        public EquipmentDepDownTask(IVLabResContext context, ModuleEquipmentData equipData, int timeOut, string storeDir, bool downDepRes = true, bool downLangPkg = true, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, progressCallback, finishedCallback, errorCallback)
        {
            // A null equipment entry or an empty store directory fires the error callback and
            // leaves the task without subtasks.
            if (equipData == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, "The equipData is null for equip dep down task."));
                return;
            }

            // 主要设备下载任务
            if (string.IsNullOrEmpty(storeDir))
            {
                var msg = string.Format("The storeDir is null or empty for equip dep down task, equip code is {0}", equipData.Code);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.ArgIsNullOrEmpty, msg));
                return;
            }

            var mainEquipTask = new EquipmentDownTask(context, equipData, timeOut, storeDir);
            mainEquipTask.OnFinishedCallback += MainEquipTask_OnFinishedCallback;
            AddTask(mainEquipTask);

            // 依赖资源下载任务
            if (downDepRes && equipData.ModuleData != null)
                AddDepDownTasks(equipData.ModuleData.Dependencies, timeOut, storeDir);

            // 语言包下载任务
            if (downLangPkg)
                AddLangPkgDownTask(equipData.Code, equipData.OnlineVersion, timeOut, storeDir, false);
        }

        protected void MainEquipTask_OnFinishedCallback(object data)
        {
            equipInfo.Refresh(data as EquipmentInfo);
            StartSubsequentTasks();
        }
    }
}
