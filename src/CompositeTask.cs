/*
 * Runs a list of subtasks as one task. AddTask hooks each subtask's progress, finished and error
 * events, and StartAllSubTasks starts every subtask that CheckCanRunParallel admits. From then on
 * the subtasks drive the composite through those events: progress is recomputed as the average of
 * all subtasks, each finished result is appended to datas, and the composite finishes once
 * CalFinishTaskCount reaches the subtask count. An error from any subtask stops the siblings still
 * Working and is passed on. Block, Pause, Resume and Stop forward to each subtask in list order
 * and return false at the first one that refuses. The lists are shared with subtask threads and
 * are changed in the callbacks only under locker.
 */
using System;
using System.Collections.Generic;
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 组合任务类，用于顺序和并发执行任务序列
    /// </summary>
    internal class CompositeTask : Task
    {
        /// <summary>
        /// Subtasks in the order they were added; AddTask keeps each one in the list at most once.
        /// </summary>
        protected List<ITask> tasks = new List<ITask>();

        /// <summary>
        /// Results in the order the subtasks finished, not the order they were added. For example,
        /// if b finishes before a, datas is [b's data, a's data].
        /// </summary>
        protected List<object> datas = new List<object>();        // 保存子任务完成回调参数

        /// <summary>
        /// The object handed to the finished callback. The base returns the live datas list itself,
        /// and a subclass can override it to shape the result.
        /// </summary>
        protected virtual object ResultData
        {
            get { return datas; }
        }

        /// <summary>
        /// Guards tasks, datas and takenInTasks. It is a Monitor lock, so the finished handler can
        /// take it and then call SubTask_OnFinishedCallback, which takes it again on the same
        /// thread.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Subtasks whose finished data has been taken in. A subtask turns Finished before its
        /// handlers run, so its state alone would let the composite finish without that data.
        /// </summary>
        private HashSet<ITask> takenInTasks = new HashSet<ITask>();

        /// <summary>
        /// Starts with no subtasks, so they must be added with AddTask before Start.
        /// </summary>
        public CompositeTask(IVLabResContext context, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {

        }

        /// <summary>
        /// A null subTasks gives an empty composite, which finishes at once when started.
        /// </summary>
        public CompositeTask(IVLabResContext context, IEnumerable<ITask> subTasks, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {
            if (subTasks != null)
            {
                AddTasks(subTasks);
            }
        }

        /// <summary>
        /// Stops at the first subtask that AddTask refuses, and the ones before it stay added. For
        /// example, with [a, null, b], a is added, b is not, and the result is false.
        /// </summary>
        public bool AddTasks(IEnumerable<ITask> subTasks)
        {
            if (subTasks == null)
            {
                return false;
            }

            foreach (var subTask in subTasks)
            {
                if (!AddTask(subTask))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A subtask already in the list returns true without hooking its events again, so its
        /// handlers are attached only once.
        /// </summary>
        public bool AddTask(ITask subTask)
        {
            if (subTask == null)
            {
                return false;
            }

            lock (locker)
            {
                if (tasks.Contains(subTask))
                {
                    return true;
                }

                // The composite learns of subtask progress, completion and errors only through
                // these events, so a subtask added any other way is never counted. Subtasks finish
                // on their own threads, so their finished data is taken in under the lock.
                subTask.OnProgressCallback += SubTask_OnProgressCallback;
                // The lambda captures subTask so the handler records which subtask finished before
                // its data is counted.
                subTask.OnFinishedCallback += data => { lock (locker) { takenInTasks.Add(subTask); SubTask_OnFinishedCallback(data); } };
                subTask.OnErrorCallback += SubTask_OnErrorCallback;
                tasks.Add(subTask);
                return true;
            }
        }

        /// <summary>
        /// Only Working short-circuits. Any other state, including Finished, goes through
        /// StartAllSubTasks again.
        /// </summary>
        public override bool Start()
        {
            if (State == TaskState.Working)
            {
                return true;
            }

            return StartAllSubTasks();
        }

        public override bool Block()
        {
            if (State == TaskState.Block || State == TaskState.Finished)
            {
                return true;
            }

            foreach (var subTask in tasks)
            {
                if (!subTask.Block())
                {
                    return false;
                }
            }

            // The state changes only after every subtask has agreed. On a refusal, the subtasks
            // already blocked stay blocked.
            State = TaskState.Block;
            return true;
        }

        public override bool Pause()
        {
            if (State == TaskState.Pause || State == TaskState.Finished)
            {
                return true;
            }

            foreach (var subTask in tasks)
            {
                if (!subTask.Pause())
                {
                    return false;
                }
            }

            State = TaskState.Pause;
            return true;
        }

        public override bool Resume()
        {
            if (State == TaskState.Working || State == TaskState.Finished)
            {
                return true;
            }

            // The state is set to Working before the subtasks resume, so a subtask that finishes
            // during its Resume finds the composite able to complete.
            State = TaskState.Working;
            foreach (var subTask in tasks)
            {
                if (!subTask.Resume())
                {
                    return false;
                }
            }

            // If a subtask's completion during the loop finished the composite, Finished is kept
            // and not overwritten by Working.
            if (State == TaskState.Finished)
            {
                return true;
            }

            State = TaskState.Working;
            return true;
        }

        /// <summary>
        /// Unlike Block and Pause, this also forwards Stop to the subtasks when the composite is
        /// Finished.
        /// </summary>
        public override bool Stop()
        {
            if (State == TaskState.Stop)
            {
                return true;
            }

            foreach (var subTask in tasks)
            {
                if (!subTask.Stop())
                {
                    return false;
                }
            }

            State = TaskState.Stop;
            return true;
        }

        public override void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            foreach (var subTask in tasks)
            {
                subTask.OnPriorityChanged(priorityLevel, priority);
            }
        }

        /// <summary>
        /// The incoming value is not used. For example, subtasks at 1.0, 0.5 and 0.0 report 0.5.
        /// </summary>
        protected virtual void SubTask_OnProgressCallback(float progress)
        {
            lock (locker)
            {
                progress = CalTotalProgress();
                InvokeProgressCallback(progress);
            }
        }

        /// <summary>
        /// Completion fires once every subtask is Finished or Stop, unless the composite has already
        /// finished, stopped or failed; a stopped subtask counts as done, so the result list can be
        /// shorter than tasks.
        /// </summary>
        protected virtual void SubTask_OnFinishedCallback(object data)
        {
            lock (locker)
            {
                // The data is stored even when no completion follows, such as after the composite
                // was stopped.
                datas.Add(data);

                if (CalFinishTaskCount() >= tasks.Count && State != TaskState.Finished && State != TaskState.Stop && State != TaskState.Error)
                {
                    InvokeFinishedCallback(ResultData);
                }
            }
        }

        /// <summary>
        /// Only subtasks in Working are stopped. Paused or blocked ones keep their state.
        /// </summary>
        protected virtual void SubTask_OnErrorCallback(ErrorInfo errorInfo)
        {
            foreach (var subTask in tasks)
            {
                if (subTask.State == TaskState.Working)
                {
                    subTask.Stop();
                }
            }

            InvokeErrorCallback(errorInfo);
        }

        protected virtual bool StartAllSubTasks()
        {
            // With nothing to do, the task reports 100% progress and finishes at once with
            // ResultData instead of starting anything.
            if (!CheckNeedDo() || tasks.Count == 0)
            {
                InvokeProgressCallback(1.0f);
                InvokeFinishedCallback(ResultData);
                return true;
            }

            foreach (var subTask in tasks)
            {
                // Subtasks refused here are not started in this pass. If a Start fails, false is
                // returned at once and the subtasks started before it keep running.
                if (CheckCanRunParallel(subTask))
                {
                    if (!subTask.Start())
                    {
                        return false;
                    }
                }
            }

            // Subtasks that fail or finish during Start reach the composite through the callbacks.
            // These checks keep a resulting Error or Finished state instead of replacing it with
            // Working.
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

        /// <summary>
        /// The base admits every subtask. A subclass can return false to hold a subtask back.
        /// </summary>
        protected virtual bool CheckCanRunParallel(ITask task)
        {
            return true;
        }

        protected virtual float CalTotalProgress()
        {
            lock (locker)
            {
                float totalProgress = 0.0f;
                foreach (var subTask in tasks)
                {
                    // Each subtask weighs the same, whatever the size of its work.
                    totalProgress += subTask.Progress;
                }

                return totalProgress / tasks.Count;
            }
        }

        protected virtual int CalFinishTaskCount()
        {
            lock (locker)
            {
                int finishedCount = 0;
                foreach (var subTask in tasks)
                {
                    // Stopped subtasks count as done without a result. For example, with three
                    // subtasks, two taken in and one stopped, the count is 3 and datas has two
                    // entries.
                    if (takenInTasks.Contains(subTask) || subTask.State == TaskState.Stop)
                    {
                        finishedCount++;
                    }
                }

                return finishedCount;
            }
        }
    }
}
