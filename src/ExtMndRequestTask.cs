using System;
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 外部中间文件请求任务基类
    /// </summary>
    internal abstract class ExtMndRequestTask : ExtMndTask
    {
        //  标记是否正在请求
        protected bool isRequesting = false;
        /// <summary>
        /// These states are only flags here; a request already under way is not cancelled and its
        /// result is dropped by OnRequestFinished or OnRequestError. A finished request stays
        /// finished.
        /// </summary>
        public override bool Block()
        {
            if (State != TaskState.Finished)
            {
                State = TaskState.Block;
            }
            return true;
        }

        public override bool Pause()
        {
            if (State != TaskState.Finished)
            {
                State = TaskState.Pause;
            }
            return true;
        }

        /// <summary>
        /// A request cannot continue from where it left off, so resuming an unfinished one starts it
        /// again.
        /// </summary>
        public override bool Resume()
        {
            return State == TaskState.Finished || Start();
        }

        public override bool Stop()
        {
            State = TaskState.Stop;
            return true;
        }

        protected ExtMndRequestTask(IVLabResContext context,
            Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, null, finishedCallback, errorCallback)
        {

        }

        protected ExtMndRequestTask(IVLabResContext context,
            int priorityLevel, PeerPriority priority,
            int timeOut, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, priorityLevel, priority, timeOut, null, finishedCallback, errorCallback)
        {

        }

        /// <summary>
        /// Results that arrive after the task left the Working state are discarded, so a paused,
        /// blocked or stopped task never reports completion.
        /// </summary>
        protected void OnRequestFinished(object info)
        {
            isRequesting = false;
            if (State != TaskState.Working)
            {
                return;
            }

            InvokeFinishedCallback(info);
        }

        /// <summary>
        /// Errors are discarded the same way when the task is no longer Working.
        /// </summary>
        protected void OnRequestError(ErrorInfo error)
        {
            isRequesting = false;
            if (State != TaskState.Working)
            {
                return;
            }

            InvokeErrorCallback(error);
        }
    }
}
