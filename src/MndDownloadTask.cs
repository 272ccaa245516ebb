/*
 * Runs a download through context.MndTaskMr, where jobs are addressed by the internal task's Key
 * together with this task's GUID. Start first checks for a cached result, then replays any
 * recorded outcome, then validates inputs before registering and starting the job. Callbacks that
 * arrive while the task is Idle, Block or Pause are recorded in isFinishDuringIBP,
 * isErrorDuringIBP and error instead of being fired, and Start or Resume replay them later.
 * Finished listeners receive ResultData, which by default is SaveFile.
 */
using System;

namespace VLabResource
{
    internal abstract class MndDownloadTask : DownloadTask
    {
        #region attr. & member var.

        protected abstract IIntMndDownTask IntMndTask { get; set; }

        /// <summary>
        /// Value handed to finished listeners; PureFileDownTask overrides it to return a
        /// PureFileInfo.
        /// </summary>
        protected virtual object ResultData
        {
            get
            {
                return this.SaveFile;
            }
        }

        #endregion attr. & member var.



        #region method

        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }

            // When the file is already present and its hash matches, the task reports full
            // progress and finishes without contacting the manager.
            if (!CheckNeedDo())
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return true;
            }

            // Replays an outcome recorded while the task was Idle, Block or Pause; a recorded
            // finish is checked before a recorded error.
            if (isFinishDuringIBP)
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return true;
            }
            if (isErrorDuringIBP)
            {
                InvokeErrorCallback(error);
                return false;
            }

            if (string.IsNullOrEmpty(Url))
            {
                string errorMessage = string.Format("The url is null or empty, save file path is {0}", this.SaveFile);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, errorMessage));
                return false;
            }

            if (string.IsNullOrEmpty(SaveFile))
            {
                string errorMessage = string.Format("The save file path is null or empty, url is {0}", Url);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, errorMessage));
                return false;
            }

            if (IntMndTask == null)
            {
                string errorMessage = string.Format("The internal mdn task do not create, url is {0}", Url);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.EnterDataError, errorMessage));
                return false;
            }

            // Registers the OnMndTask* handlers, which subclasses can override to scale progress
            // or chain a further stage.
            if (!context.MndTaskMr.AddTask(IntMndTask, GUID, OnMndTaskProgress, OnMndTaskFinished, OnMndTaskError))
            {
                string errorMessage = string.Format("Add the internal mnd to manager is failed, url is {0}", Url);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.EnterDataError, errorMessage));
                return false;
            }
            // State is set to Working before StartTask so that callbacks, synchronous or from another
            // thread, fire directly instead of being recorded.
            State = TaskState.Working;
            if (!context.MndTaskMr.StartTask(IntMndTask.Key, GUID))
            {
                string errorMessage = string.Format("Start task failed, url is {0}", Url);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.Unknow, errorMessage));
                return false;
            }

            // Callbacks can finish or fail the task inside StartTask, so State is read again
            // afterwards.
            if (State == TaskState.Error)
            {
                return false;
            }

            if (State == TaskState.Finished)
            {
                return true;
            }

            return true;
        }

        public override bool Block()
        {
            if (State == TaskState.Block || State == TaskState.Finished)
            {
                return true;
            }

            // Handlers stay registered while blocked; events that arrive during the block are
            // recorded by the OnTask* handlers instead of being delivered.
            context.MndTaskMr.BlockTask(IntMndTask.Key, GUID);
            State = TaskState.Block;
            return true;
        }

        public override bool Pause()
        {
            if (State == TaskState.Pause || State == TaskState.Finished)
            {
                return true;
            }

            // Without a URL or save path, Pause returns false and raises no error callback.
            if (string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(SaveFile))
            {
                return false;
            }
            context.MndTaskMr.PauseTask(IntMndTask.Key, GUID);

            State = TaskState.Pause;
            return true;
        }

        public override bool Resume()
        {
            if (State == TaskState.Working || State == TaskState.Finished)
            {
                return true;
            }

            if (isFinishDuringIBP)
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return true;
            }
            if (isErrorDuringIBP)
            {
                InvokeErrorCallback(error);
                return false;
            }

            if (string.IsNullOrEmpty(Url))
            {
                string errorMessage = string.Format("Resume task failed, url is null or enpty, SaveFile is {0}", SaveFile);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, errorMessage));
                return false;
            }

            if (string.IsNullOrEmpty(SaveFile))
            {
                string errorMessage = string.Format("Resume task failed, save file path is null or enpty, Url is {0}", Url);
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, errorMessage));
                return false;
            }

            // Working is set before ResumeTask for the same reason as in Start; if the manager
            // cannot resume, the previous state is restored first so that Start does not see
            // Working and return early.
            TaskState oldState = State;
            State = TaskState.Working;

            if (!context.MndTaskMr.ResumeTask(IntMndTask.Key, GUID))
            {
                State = oldState;
                // Falls back to a full Start, which runs the cache, input and registration steps
                // again.
                return Start();
            }

            if (State == TaskState.Error)
            {
                return false;
            }

            if (State == TaskState.Finished)
            {
                return true;
            }

            // Replays an outcome that was recorded before the state switched to Working.
            if (isFinishDuringIBP)
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return true;
            }
            if (isErrorDuringIBP)
            {
                InvokeErrorCallback(error);
                return false;
            }

            return true;
        }

        public override bool Stop()
        {
            if (State == TaskState.Stop)
            {
                return true;
            }

            // A finished task only changes to Stop; the manager is not contacted.
            if (State == TaskState.Finished)
            {
                State = TaskState.Stop;
                return true;
            }

            if (string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(SaveFile))
            {
                return false;
            }

            // The OnTask* handlers are the ones the copy or unzip stage registers, the OnMndTask*
            // handlers the ones the download stage registers; both are removed.
            context.MndTaskMr.RemoveTask(IntMndTask.Key, GUID, OnTaskProgress, OnTaskFinished, OnTaskError);
            context.MndTaskMr.RemoveTask(IntMndTask.Key, GUID, OnMndTaskProgress, OnMndTaskFinished, OnMndTaskError);
            State = TaskState.Stop;
            return true;
        }

        public override void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            // Forwards the new priority to the manager; the base override is not called, so the
            // task's own priority fields are not updated.
            context.MndTaskMr.SetTaskPriority(IntMndTask.Key, priorityLevel, priority);
        }

        #endregion method



        #region member function

        protected MndDownloadTask(IVLabResContext context
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {

        }

        protected MndDownloadTask(IVLabResContext context
            , string url
            , int timeOut
            , string saveFile
            , string md5Hash = null
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, url, timeOut, saveFile, md5Hash, progressCallback, finishedCallback, errorCallback)
        {
        }

        /// <summary>
        /// Hooks the manager calls for the download stage; by default they forward to the OnTask*
        /// handlers.
        /// </summary>
        protected virtual void OnMndTaskProgress(float progress)
        {
            OnTaskProgress(progress);
        }

        protected virtual void OnMndTaskFinished(object data)
        {
            OnTaskFinished(data);
        }

        protected virtual void OnMndTaskError(VLabInterface.ErrorInfo errorInfo)
        {
            OnTaskError(errorInfo);
        }

        protected virtual void OnTaskProgress(float progress)
        {
            // While the task is Idle, Block or Pause, progress is only stored, and a recorded
            // error is cleared so that Start or Resume will not replay it.
            if (State == TaskState.Idle || State == TaskState.Block || State == TaskState.Pause)
            {
                Progress = progress;
                isErrorDuringIBP = false;
                return;
            }

            InvokeProgressCallback(progress);
        }

        protected virtual void OnTaskFinished(object data)
        {
            if (State == TaskState.Idle || State == TaskState.Block || State == TaskState.Pause)
            {
                isFinishDuringIBP = true;
                return;
            }

            // Sends ResultData rather than data, so listeners get SaveFile (or the subclass
            // result) instead of the manager's payload.
            InvokeFinishedCallback(ResultData);
        }

        protected virtual void OnTaskError(VLabInterface.ErrorInfo errorInfo)
        {
            if (State == TaskState.Idle || State == TaskState.Block || State == TaskState.Pause)
            {
                // The recorded error is copied field by field into this class's own instance,
                // which Start and Resume later pass to InvokeErrorCallback.
                if (error == null)
                {
                    error = new VLabInterface.ErrorInfo();
                }

                error.errorCode = errorInfo.errorCode;
                error.errorMessage = errorInfo.errorMessage;

                isErrorDuringIBP = true;
                return;
            }

            // Errors are logged with the URL only when they are delivered, not when they are
            // recorded.
            LogUtility.LogError("[MndDownloadTask] OnTaskError: errorCode is {0}\r\n errorMessage is {1}\r\n Url is {2}", errorInfo.errorCode, errorInfo.errorMessage, Url);
            InvokeErrorCallback(errorInfo);
        }

        #endregion member function

        #region error handle

        private bool isFinishDuringIBP = false;

        private bool isErrorDuringIBP = false;

        private VLabInterface.ErrorInfo error;

        #endregion error handle
    }
}
