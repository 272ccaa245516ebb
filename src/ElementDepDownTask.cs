/*
 * Downloads one equipment element and then the sub-elements it lists, as two stages that share one
 * progress scale. The constructor builds the main-element download. When that finishes, the
 * element's local file is read for sub-element codes, and if there are any, a request-and-download
 * task for them is created and becomes the current stage. Block, Pause, Resume and Stop go to
 * whichever stage is current, and priority changes go to each stage that exists. The result is one
 * EquipmentInfo refreshed from the main element and extended with the sub-elements' infos.
 */
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform;

namespace VLabResource
{
    class ElementDepDownTask : Task
    {
        protected ITask mainEleDownTask;
        protected ITask subElesDownTask;
        /// <summary>
        /// Stage that control calls go to: the main download until sub-elements are requested, then
        /// the sub-element task.
        /// </summary>
        protected ITask current;

        protected int timeOut;
        protected string storeDir;
        /// <summary>
        /// Single result object handed to the finished callback, filled first from the main element
        /// and then from the sub-elements.
        /// </summary>
        protected EquipmentInfo equipInfo = new EquipmentInfo();

        /// <summary>
        /// Share of overall progress given to the main download; the remaining 0.25 is spread over
        /// the sub-element stage.
        /// </summary>
        protected float mainEleDownRatio = 0.75f; // 主元素下载过程占比的默认值

        public ElementDepDownTask(IVLabResContext context, ModuleEquipmentData eleData, int timeOut, string storeDir,
                                  System.Action<float> progressCallback = null,
                                  System.Action<object> finishedCallback = null,
                                  System.Action<ErrorInfo> errorCallback = null)
            : base(context,progressCallback,finishedCallback,errorCallback)
        {
            // When eleData or storeDir is missing, the error callback fires inside the constructor
            // and mainEleDownTask stays null, so a later Start reports a null-reference error and
            // returns false.
            if (eleData == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.NullReferenceException, "The eleData is null."));
                return;
            }

            if (string.IsNullOrEmpty(storeDir))
            {
                string desc = string.Format("The storeDir is null or empty, element code is {0}", eleData.Code);
                InvokeErrorCallback(new ErrorInfo(ErrorCode.NullReferenceException, desc));
                return;
            }

            this.timeOut = timeOut;
            this.storeDir = storeDir;
            mainEleDownTask = new EquipmentDownTask(context, eleData, timeOut, storeDir);
            mainEleDownTask.OnProgressCallback += MainEleDownTask_OnProgressCallback;
            mainEleDownTask.OnFinishedCallback += MainEleDownTask_OnFinishedCallback;
            mainEleDownTask.OnErrorCallback += InvokeErrorCallback;

            current = mainEleDownTask;
        }

        public override bool Start()
        {
            if (State == TaskState.Working)
                return true;

            if (mainEleDownTask == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.NullReferenceException, "The mainEleDownTask is null."));
                return false;
            }

            // The main download can finish or fail inside its own Start, and its callbacks then
            // move this task to Finished or Error. Those states are kept, not overwritten with
            // Working.
            if (!mainEleDownTask.Start()) return false;

            if (State == TaskState.Error) return false;

            if (State == TaskState.Finished) return true;

            State = TaskState.Working;
            return true;
        }

        public override bool Block()
        {
            if (State == TaskState.Block || State == TaskState.Finished)
                return true;

            // Returns false when there is no current stage or it refuses, and this task's state is
            // left unchanged.
            if (current == null || !current.Block())
                return false;

            State = TaskState.Block;
            return true;
        }

        public override bool Pause()
        {
            if (State == TaskState.Pause || State == TaskState.Finished)
                return true;

            if (current == null || !current.Pause())
                return false;

            State = TaskState.Pause;
            return true;
        }

        public override bool Resume()
        {
            if (State == TaskState.Working || State == TaskState.Finished)
                return true;

            if (current == null || !current.Resume())
                return false;

            if (State == TaskState.Error) return false;

            if (State == TaskState.Finished) return true;

            State = TaskState.Working;
            return true;
        }

        public override bool Stop()
        {
            if (State == TaskState.Stop)
                return true;

            if (current == null || !current.Stop())
                return false;

            State = TaskState.Stop;
            return true;
        }

        public override void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            if (mainEleDownTask != null)
            {
                mainEleDownTask.OnPriorityChanged(priorityLevel, priority);
            }

            if (subElesDownTask != null)
            {
                subElesDownTask.OnPriorityChanged(priorityLevel, priority);
            }
        }

        #region Callback

        private void MainEleDownTask_OnProgressCallback(float progress)
        {
            InvokeProgressCallback(progress * mainEleDownRatio);
        }

        private void MainEleDownTask_OnFinishedCallback(object data)
        {
            EquipmentInfo mainEleInfo = data as EquipmentInfo;
            if (mainEleInfo == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.CallbackDataError, "Can not get the down info of main equip."));
                return;
            }
            equipInfo.Refresh(mainEleInfo);

            // The sub-element codes come from the main element's file in storeDir, not from server
            // data, so this step relies on the main download having just completed.
            RaldeDorElemenetHelper.LocalEquipInfo localInfo = RaldeDorElemenetHelper.LoadEquipInfoFromRaldeDorFile(storeDir, mainEleInfo.code);
            if (localInfo == null)
            {
                InvokeErrorCallback(new ErrorInfo(ErrorCode.CallbackDataError, "Parse main equip info from local file is failed."));
                return;
            }

            // With no sub-elements the task ends here at full progress, carrying only the main
            // element's info.
            if (localInfo.subEquipCodes == null || localInfo.subEquipCodes.Count == 0)
            {
                InvokeProgressCallback(1);
                InvokeFinishedCallback(equipInfo);
                return;
            }

            ITask eleRequestTask = ModuleEquipmentRequestTask.RequestEquipmentsByCodes(context, priorityLevel, priority, timeOut, localInfo.subEquipCodes);
            subElesDownTask = new ElementsDownTask(context, eleRequestTask, localInfo.subEquipCodes, timeOut, storeDir,
                                                    SubElesDownTask_OnProgressCallback,
                                                    SubElesDownTask_OnFinishedCallback,
                                                    InvokeErrorCallback);
            current = subElesDownTask;
            if (current.Start())
            {
                // As in Start, a sub-element stage that finishes, fails or stops during its own
                // Start keeps that state.
                if (State == TaskState.Finished || State == TaskState.Error || State == TaskState.Stop) { return; }
                State = TaskState.Working;
            }
        }

        protected void SubElesDownTask_OnProgressCallback(float progress)
        {
            // Maps sub-stage progress into the last quarter. With the default ratio 0.75, a sub
            // progress of 0.5 gives 0.75 + 0.25 * 0.5 = 0.875.
            progress = mainEleDownRatio + (1f - mainEleDownRatio) * progress;
            InvokeProgressCallback(progress);
        }

        protected void SubElesDownTask_OnFinishedCallback(object data)
        {
            // 只要子元素下载完成，就认为该元仪器下载完成
            if (data is ICollection<EquipmentInfo>)
            {
                // A result that is not a collection of EquipmentInfo still finishes the task, just
                // without any sub-element infos appended.
                equipInfo.depResInfo.AppendInfos(data as ICollection<EquipmentInfo>);
            }
            InvokeFinishedCallback(equipInfo);
        }

        #endregion
    }
}
