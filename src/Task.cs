/*
 * Base of every task: it holds the GUID, State, Progress, Error and three callback events. The
 * Invoke* helpers are where finishing and failing change State: a finish sets Finished before the
 * listeners run, and an error sets Error and copies its details into the reused Error object.
 * Subclasses implement the lifecycle commands, and CheckNeedDo defaults to reporting that work is
 * needed.
 */
using System;

namespace VLabResource
{
    internal abstract class Task : ITask
    {
        #region attr. & member var.

        public string GUID { get; protected set; }

        public TaskState State { get; protected set; }

        public VLabInterface.ErrorInfo Error { get; protected set; }

        public float Progress { get; protected set; }

        protected int priorityLevel;

        protected PeerPriority priority;

        protected IVLabResContext context;

        #endregion attr. & member var.



        #region ctor.

        public Task(IVLabResContext context
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
        {
            // Each instance gets a new GUID, which derived tasks use as the owner identity when
            // they register with the task manager.
            GUID = Guid.NewGuid().ToString();

            // Constructor callbacks are assigned, while AddCallback later appends more listeners.
            OnProgressCallback = progressCallback;
            OnFinishedCallback = finishedCallback;
            OnErrorCallback = errorCallback;

            this.context = context;
        }

        #endregion ctor.



        #region method

        public abstract bool Start();

        public abstract bool Block();

        public abstract bool Pause();

        public abstract bool Resume();

        public abstract bool Stop();

        public virtual void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            this.priorityLevel = priorityLevel;
            this.priority = priority;
        }

        public virtual void AddCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<VLabInterface.ErrorInfo> errorCallback = null)
        {
            if (progressCallback != null)
            {
                OnProgressCallback += progressCallback;
            }

            // Only finished callbacks that are Action<object> are kept here; an Action<string>,
            // for example, is not an Action<object> and is skipped unless a subclass handles it.
            if (finishedCallback is Action<object>)
            {
                OnFinishedCallback += finishedCallback as Action<object>;
            }

            if (errorCallback != null)
            {
                OnErrorCallback += errorCallback;
            }
        }

        public virtual void RemoveCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<VLabInterface.ErrorInfo> errorCallback = null)
        {
            if (progressCallback != null)
            {
                OnProgressCallback -= progressCallback;
            }

            if (finishedCallback is Action<object>)
            {
                OnFinishedCallback -= finishedCallback as Action<object>;
            }

            if (errorCallback != null)
            {
                OnErrorCallback -= errorCallback;
            }
        }

        #endregion method



        #region member function

        protected virtual bool CheckNeedDo()
        {
            return true;
        }

        protected virtual void InvokeProgressCallback(float progress)
        {
            // Progress is stored even when no listener is attached, so it can be read later.
            this.Progress = progress;

            DelegateHelper.InvokeAction<float>(OnProgressCallback, progress);
        }

        protected virtual void InvokeFinishedCallback(object info)
        {
            // State is set before the listeners run, so a listener that reads State sees Finished.
            State = TaskState.Finished;

            DelegateHelper.InvokeAction<object>(OnFinishedCallback, info);
        }

        protected virtual void InvokeErrorCallback(VLabInterface.ErrorInfo errorInfo)
        {
            State = TaskState.Error;
            // One Error instance is reused, and each new error overwrites its fields, so a caller
            // holding the reference sees later errors as well.
            if (Error == null)
            {
                Error = new VLabInterface.ErrorInfo();
            }
            // A null errorInfo is replaced with code Unknow and a fixed message, so listeners
            // never receive null.
            if (errorInfo == null)
            {
                Error.errorCode = VLabInterface.ErrorCode.Unknow;
                Error.errorMessage = "未知错误：任务发生错误，但未收到错误描述信息";
            }
            else
            {
                Error.errorCode = errorInfo.errorCode;
                Error.errorMessage = errorInfo.errorMessage;
            }

            LogUtility.LogError("[Task] InvokeErrorCallback: code is {0} message is {1}", Error.errorCode, Error.errorMessage);
            // Listeners receive the stored Error object, not the errorInfo that was passed in.
            DelegateHelper.InvokeAction<VLabInterface.ErrorInfo>(OnErrorCallback, Error);
        }

        #endregion member function




        #region event

        public event Action<float> OnProgressCallback;

        public event Action<object> OnFinishedCallback;

        public event Action<VLabInterface.ErrorInfo> OnErrorCallback;

        #endregion event
    }
}
