/*
 * Runs a request task first, and a subclass then acts on its response in
 * RequestTask_OnFinishedCallback. Start finishes at once when CheckNeedDo reports no work, and
 * otherwise starts the request. Block and Pause are forwarded to the request unless it has
 * finished. Resume goes through Start unless the request or this task has finished. Responses and
 * errors that arrive while the task is blocked or paused are dropped, not stored.
 */
using System.Collections.Generic;
using System;
using System.Timers;

namespace VLabResource
{
    internal abstract class ModuleRequestDownTask : CompositeTask
    {
        #region member var.

        protected int timeOut;

        protected string storeDir;

        protected ITask requestTask;

        #endregion member var.


        #region method

        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }

            // When no work is needed, the task reports full progress and finishes without running
            // the request.
            if (!CheckNeedDo())
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return true;
            }
            if (requestTask == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The request task is null."));
                return false;
            }

            // Working is set before the request starts so callbacks fired inside Start are
            // delivered, and State is rechecked afterwards.
            State = TaskState.Working;

            if (!requestTask.Start())
            {
                return false;
            }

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

        /// <summary>
        /// A constructor that failed leaves requestTask null; then only this task changes state.
        /// </summary>
        public override bool Block()
        {
            if (requestTask != null && requestTask.State != TaskState.Finished)
            {
                requestTask.Block();
            }

            return base.Block();
        }

        public override bool Pause()
        {
            if (requestTask != null && requestTask.State != TaskState.Finished)
            {
                requestTask.Pause();
            }

            return base.Pause();
        }

        public override bool Resume()
        {
            // A response that arrived while the task was blocked or paused was dropped, so unless
            // something has finished, resuming calls Start again, which restarts the request.
            if (requestTask?.State == TaskState.Finished || State == TaskState.Finished)
            {
                return base.Resume();
            }

            return Start();
        }

        public override bool Stop()
        {
            // The null-conditional covers a constructor that failed and left requestTask null.
            requestTask?.Stop();

            return base.Stop();
        }
        #endregion method



        #region ctor.

        protected ModuleRequestDownTask(IVLabResContext context
            , ITask requestTask
            , int timeOut
            , string storeDir
            , Action<float> progressCallback = null
            , Action<object> finishedCallback = null
            , Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {
            // Either early return leaves timeOut, storeDir and requestTask unset, and a later
            // Start then fails with "The request task is null."
            if (requestTask == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The requestTask is null for down task."));
                return;
            }

            if (string.IsNullOrEmpty(storeDir))
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The storeDir is null or empty for down task."));
                return;
            }

            this.timeOut = timeOut;
            this.storeDir = storeDir;

            requestTask.OnFinishedCallback += OnRequestTask_OnFinishedCallback;
            requestTask.OnErrorCallback += RequestTask_OnErrorCallback;

            this.requestTask = requestTask;
        }

        #endregion ctor.



        #region member function

        private void OnRequestTask_OnFinishedCallback(object response)
        {
            // The response is discarded rather than kept; Resume later calls Start, which runs the
            // request again.
            if (State == TaskState.Block || State == TaskState.Pause)
            {
                return;
            }

            RequestTask_OnFinishedCallback(response);
        }

        protected abstract void RequestTask_OnFinishedCallback(object response);

        protected virtual void RequestTask_OnErrorCallback(VLabInterface.ErrorInfo error)
        {
            // Errors during Block or Pause are dropped in the same way and do not put the task
            // into Error.
            if (State == TaskState.Block || State == TaskState.Pause)
            {
                return;
            }

            InvokeErrorCallback(error);
        }

        /// <summary>
        /// Builds a message from the missing items: resType "module" with items {"a", "b"} gives
        /// "The expected module info not requested: a  b  ", with two spaces after each item.
        /// </summary>
        protected string GetNoRequestedDesc(string resType, ICollection<string> noRequestedItems)
        {
            string noRequestedDesc = string.Empty;
            foreach (var item in noRequestedItems)
            {
                noRequestedDesc += string.Format("{0}  ", item);
            }

            return string.Format("The expected {0} info not requested: {1}", resType, noRequestedDesc);
        }

        #endregion member function
    }
}
