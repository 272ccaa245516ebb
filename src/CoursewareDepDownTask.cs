/*
 * Runs a course download and then a dependency download as one task, sending Start, Block, Pause,
 * Resume and Stop to whichever child task is held in current. The constructor subscribes to the
 * course task's events and makes it current. Subclasses supply the finished handlers for both
 * stages. Progress from the course stage fills the first courseDownRatio of the range, and the
 * dependency stage fills the rest. A finished result goes both to the base Action<object>
 * listeners and to the typed onFinishedCallback.
 */
using System;

namespace VLabResource
{
    internal abstract class CoursewareDepDownTask : Task
    {
        #region member var.

        /// <summary>
        /// Typed finished listeners, kept apart from the base Action&lt;object&gt; event; the
        /// InvokeFinishedCallback override below fires both.
        /// </summary>
        protected Action<CoursewareDepInfo> onFinishedCallback;

        /// <summary>
        /// Result handed to finished listeners; the constructor creates it with source
        /// ReturnFromCache.
        /// </summary>
        protected CoursewareDepInfo courseInfo;

        protected ITask courseDownTask;

        protected ITask equipDownTask;

        protected string equipStoreDir;

        protected int timeOut;

        /// <summary>
        /// Child that lifecycle commands go to; the constructor sets it to courseDownTask, and it
        /// stays null if that argument was null.
        /// </summary>
        protected ITask current;

        #endregion member var.

        #region method

        protected abstract void CourseDownTask_OnFinishedCallback(object data);

        protected abstract void DepResDownTask_OnFinishedCallback(object data);

        public override bool Start()
        {
            // A child's callbacks can run inside current.Start() and move this task to Error or
            // Finished, so State is checked again after the call and only then set to Working,
            // which would otherwise overwrite that outcome.
            if (State == TaskState.Working)
            {
                return true;
            }

            if (current == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The current task is null."));
                return false;
            }

            // A child that refuses to start makes this return false without changing this task's
            // State.
            if (!current.Start())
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

            State = TaskState.Working;

            return true;
        }

        public override bool Block()
        {
            if (State == TaskState.Block)
            {
                return true;
            }

            if (current == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The current task is null."));
                return false;
            }

            if (!current.Block())
            {
                return false;
            }

            State = TaskState.Block;

            return true;
        }

        public override bool Pause()
        {
            // A finished task counts as already paused, so its Finished state is kept.
            if (State == TaskState.Pause || State == TaskState.Finished)
            {
                return true;
            }

            if (current == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The current task is null for course dep down task."));
                return false;
            }

            if (!current.Pause())
            {
                return false;
            }

            State = TaskState.Pause;

            return true;
        }

        public override bool Resume()
        {
            if (State == TaskState.Working)
            {
                return true;
            }

            if (current == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The current task is null for course dep down task."));
                return false;
            }

            // As in Start, the child's callbacks may finish or fail this task during Resume, so
            // State is rechecked before it is set to Working.
            if (!current.Resume())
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

            State = TaskState.Working;

            return true;
        }

        public override bool Stop()
        {
            if (State == TaskState.Stop)
            {
                return true;
            }

            // Unlike the other commands, a null current is allowed here, so a task whose
            // constructor failed can still reach Stop.
            if (current != null)
            {
                if (!current.Stop())
                {
                    return false;
                }
            }

            State = TaskState.Stop;

            return true;
        }

        public override void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            // Forwards to both children whether or not they are current; the base override is not
            // called, so this task's own priority fields are left unchanged.
            if (courseDownTask != null)
            {
                courseDownTask.OnPriorityChanged(priorityLevel, priority);
            }

            if (equipDownTask != null)
            {
                equipDownTask.OnPriorityChanged(priorityLevel, priority);
            }
        }

        /// <summary>
        /// The finished callback is stored once. The base keeps it if it is Action&lt;object&gt;,
        /// and this override keeps any other Action&lt;CoursewareDepInfo&gt;, so either delegate
        /// type is accepted.
        /// </summary>
        public override void AddCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<VLabInterface.ErrorInfo> errorCallback = null)
        {
            base.AddCallback<T>(progressCallback, finishedCallback, errorCallback);

            // Action is contravariant, so an Action<object> also passes the first test; the second
            // test keeps it out of onFinishedCallback, where it would be called a second time.
            if (finishedCallback is Action<CoursewareDepInfo> && !(finishedCallback is Action<object>))
            {
                onFinishedCallback += finishedCallback as Action<CoursewareDepInfo>;
            }
        }

        public override void RemoveCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<VLabInterface.ErrorInfo> errorCallback = null)
        {
            base.RemoveCallback<T>(progressCallback, finishedCallback, errorCallback);

            // Uses the same test as AddCallback so a delegate is removed from the same list it was
            // added to.
            if (finishedCallback is Action<CoursewareDepInfo> && !(finishedCallback is Action<object>))
            {
                onFinishedCallback -= finishedCallback as Action<CoursewareDepInfo>;
            }
        }

        #endregion method



        #region ctor.

        /// <summary>
        /// Share of total progress given to the course stage: course progress 0.5 reports 0.125,
        /// and dependency progress 0.5 reports 0.25 + 0.75 × 0.5 = 0.625.
        /// </summary>
        protected float courseDownRatio = 0.25f;

        /// <summary>
        /// Passes null as the base finished callback because the typed finishedCallback is stored
        /// in onFinishedCallback instead.
        /// </summary>
        protected CoursewareDepDownTask(IVLabResContext context, ITask courseDownTask, int timeOut, string equipStoreDir, Action<float> progressCallback = null, Action<CoursewareDepInfo> finishedCallback = null, Action<VLabInterface.ErrorInfo> errorCallback = null)
            : base(context, progressCallback, null, errorCallback)
        {
            // Returning early leaves every field unset, including current, so a later Start
            // reports that the current task is null.
            if (courseDownTask == null)
            {
                InvokeErrorCallback(new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.VLabInternal, "The courseDownTask is null for course dep down task."));
                return;
            }

            this.onFinishedCallback = finishedCallback;
            this.courseDownTask = courseDownTask;
            this.timeOut = timeOut;
            this.equipStoreDir = equipStoreDir;
            this.courseInfo = new CoursewareDepInfo();
            this.courseInfo.source = DownResSource.ReturnFromCache;

            courseDownTask.OnProgressCallback += CourseDownTask_OnProgressCallback;
            courseDownTask.OnFinishedCallback += CourseDownTask_OnFinishedCallback;
            // Errors from the course task are passed straight through and put this task into the
            // Error state.
            courseDownTask.OnErrorCallback += InvokeErrorCallback;

            current = courseDownTask;
        }

        protected override void InvokeFinishedCallback(object info)
        {
            base.InvokeFinishedCallback(info);

            // If info is not a CoursewareDepInfo, the typed listeners receive null.
            DelegateHelper.InvokeAction<CoursewareDepInfo>(onFinishedCallback, info as CoursewareDepInfo);
        }

        #endregion ctor.



        #region member function.

        protected virtual void CourseDownTask_OnProgressCallback(float progress)
        {
            InvokeProgressCallback(progress * courseDownRatio);
        }

        protected virtual void DepResDownTask_OnProgressCallback(float progress)
        {
            // Maps the range 0–1 onto courseDownRatio–1, so the dependency stage continues from
            // where the course stage left off.
            progress = courseDownRatio + (1.0f - courseDownRatio) * progress;

            InvokeProgressCallback(progress);
        }

        #endregion member function
    }
}
