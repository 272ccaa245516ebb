/*
 * Schedules tasks by integer priority level, with lower numbers served first. AddTask puts each
 * task in a per-level list and keeps priorityList sorted. Every 200 ms the background thread walks
 * the levels in order and lets at most MaxRunCount tasks be active across all of them. It starts
 * Idle tasks, resumes Block ones, retries some Error ones, blocks Working ones past the limit, and
 * removes finished, stopped or abandoned ones, reporting their GUIDs through the remove callback.
 * Pausing marks a level or everything so the dispatch pass skips it. Resuming only turns Pause
 * into Block and leaves the real restart to the dispatch pass. The dispatch pass and the public
 * methods share one lock on the instance.
 */
using System.Collections.Generic;
using VLabInterface;
using System.Threading;
using System;
using VLabPlatform.Single;
using System.Runtime.CompilerServices;

namespace VLabResource
{
    /// <summary>
    ///  基于优先级的任务管理器
    /// </summary>
    internal sealed class TaskManager : Singleton<TaskManager>, ITaskManager
    {
        /// <summary>
        /// A single limit across all levels, not per level.
        /// </summary>
        public int MaxRunCount { get; set; } = 3;   //  默认3

        /// <summary>
        /// When false, every task that reaches Error is stopped and removed on the next pass.
        /// </summary>
        public bool AutoResumeTask { get; set; }        //  是否自动恢复任务

        /// <summary>
        /// Compared with the counts in taskRtTimesDic. With 0, the first check finds no entry and
        /// allows one retry, and after that 1 &gt;= 0 refuses.
        /// </summary>
        public int AutoResumeTaskTimes { get; set; }    //  每个体自动恢复任务最大次数

        private Thread thread;

        /// <summary>
        /// The levels present in taskDic, kept in ascending order, so index 0 is served first.
        /// </summary>
        private List<int> priorityList = new List<int>();

        /// <summary>
        /// The head of each list is dispatched first. AddTask puts urgent tasks at the head, and
        /// PauseTask moves paused ones to the tail.
        /// </summary>
        private Dictionary<int, List<ITask>> taskDic = new Dictionary<int, List<ITask>>();

        /// <summary>
        /// Retry counts per task GUID. An entry is dropped whenever its task leaves the manager.
        /// </summary>
        private Dictionary<string, int> taskRtTimesDic = new Dictionary<string, int>();

        /// <summary>
        /// While set, the dispatch pass returns at once, so nothing is started, blocked or removed.
        /// </summary>
        private bool isPauseAll;

        /// <summary>
        /// Levels the dispatch pass skips entirely. Their tasks neither use nor get slots, and a
        /// level can be marked before it has any tasks.
        /// </summary>
        private List<int> pausePriorities = new List<int>();
        /// <summary>
        /// Private for the singleton, so the dispatch thread starts when the instance is first
        /// created.
        /// </summary>
        private TaskManager()
        {
            thread = new Thread(Update) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// The loop never exits. The thread is a background thread, so it does not keep the process
        /// alive.
        /// </summary>
        private void Update()
        {
            while (true)
            {
                DispatchTasks();

                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Runs every 200 ms on the background thread. It and the public methods hold this
        /// manager's lock, so callers on other threads wait for the pass to end.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void DispatchTasks()
        {
            if (isPauseAll)
            {
                return;
            }

            if (taskDic.Count == 0)
            {
                return;
            }

            int activeCount = 0;

            for (int i = 0; i < priorityList.Count; i++)
            {
                if (pausePriorities.Contains(priorityList[i]))
                {
                    continue;
                }

                List<ITask> taskList = taskDic[priorityList[i]];
                // For example, with MaxRunCount 3 and two active tasks at level 1, level 2 gets
                // one slot, and later levels get none.
                int canRunCount = MaxRunCount - activeCount;
                if (canRunCount > 0)
                {
                    activeCount += DispatchTasks(taskList, canRunCount);

                    // An emptied level is dropped, and i is stepped back so the next level is not
                    // skipped. Levels reached with no slots left are never dropped here.
                    if (taskList.Count == 0)
                    {
                        taskDic.Remove(priorityList[i]);
                        priorityList.RemoveAt(i);
                        i--;
                    }
                }
                else
                {
                    // Once the slots are used up, Working tasks at later levels are blocked.
                    // Finished or errored ones there wait for a pass that reaches them with a free
                    // slot.
                    BlockTasks(taskList);
                }
            }
        }

        /// <summary>
        /// Returns how many tasks in this list count as active, at most canRunCount. Tasks past
        /// that number are handled in the else branch, where Working is blocked and finished ones
        /// are still removed.
        /// </summary>
        private int DispatchTasks(List<ITask> tasks, int canRunCount)
        {
            int activeCount = 0;

            for (int i = 0; i < tasks.Count; i++)
            {
                ITask task = tasks[i];

                if (activeCount < canRunCount)
                {
                    switch (task.State)
                    {
                        case TaskState.Idle:
                            {
                                // A task that fails to start takes no slot and stays in the list,
                                // where the next pass sees whatever state it is left in.
                                if (!task.Start())
                                {
                                    //执行出错，通过FinishedCallback通知调用方
                                    continue;
                                }

                                activeCount++;
                                break;
                            }
                        case TaskState.Working:
                            {
                                activeCount++;
                                break;
                            }
                        case TaskState.Block:
                            {
                                // A task in Pause falls to default in both branches, so it keeps
                                // its place without taking a slot until something moves it to
                                // Block.
                                if (!task.Resume())
                                {
                                    continue;
                                }

                                activeCount++;
                                break;
                            }
                        case TaskState.Stop:    //  删除之前没回调，如果回调进度和完成使用者可能不知道状态
                        case TaskState.Finished:
                            {
                                // Removal shifts the later tasks down one index, so i is stepped
                                // back.
                                tasks.Remove(task);
                                taskRtTimesDic.Remove(task.GUID);
                                i--;

                                // The callback runs on the dispatch thread with the manager's lock
                                // held.
                                InvokeRemoveTasksCallback(task.GUID);
                                break;
                            }
                        case TaskState.Error:
                            {
                                // For example, with AutoResumeTaskTimes 3, a task can be retried
                                // three times, and the fourth check stops and removes it. The
                                // count rises even when Resume returns false.
                                if (CheckErrorTaskCanResume(task))
                                {
                                    //  自动恢复,不删任务，只在一个进度的情况下起作用
                                    if (task.Resume())
                                    {
                                        activeCount++;
                                    }
                                    if (taskRtTimesDic.ContainsKey(task.GUID))
                                    {
                                        taskRtTimesDic[task.GUID] += 1;
                                    }
                                    else
                                    {
                                        taskRtTimesDic.Add(task.GUID, 1);
                                    }
                                }
                                else
                                {
                                    // Stopped before removal, so the manager no longer tracks a
                                    // live task.
                                    task.Stop();
                                    //  失败,1、自动恢复3次失败 2、无权限状态
                                    tasks.Remove(task);
                                    taskRtTimesDic.Remove(task.GUID);
                                    i--;

                                    InvokeRemoveTasksCallback(task.GUID);
                                }

                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
                else
                {
                    switch (task.State)
                    {
                        case TaskState.Working:
                            {
                                // Idle tasks past the limit are left alone and start later, when a
                                // slot frees.
                                task.Block();
                                break;
                            }
                        case TaskState.Stop:
                        case TaskState.Finished:
                            {
                                tasks.Remove(task);
                                taskRtTimesDic.Remove(task.GUID);
                                i--;

                                InvokeRemoveTasksCallback(task.GUID);
                                break;
                            }
                        case TaskState.Error:
                            {
                                //  1、恢复次数大于设定2、没网3、权限回收导致下载失败
                                if (!CheckErrorTaskCanResume(task))
                                {
                                    task.Stop();
                                    tasks.Remove(task);
                                    taskRtTimesDic.Remove(task.GUID);
                                    i--;

                                    InvokeRemoveTasksCallback(task.GUID);
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }

            return activeCount;
        }

        private void BlockTasks(List<ITask> tasks)
        {
            foreach (var task in tasks)
            {
                if (task.State == TaskState.Working)
                {
                    task.Block();
                }
            }
        }

        /// <summary>
        /// True only when auto-resume is on, the task has an Error with code ProtocolError or
        /// BTNetworkError, and its retry count is below AutoResumeTaskTimes.
        /// </summary>
        private bool CheckErrorTaskCanResume(ITask task)
        {
            if (AutoResumeTask)
            {
                if (task.Error != null)
                {
                    if (task.Error.errorCode == ErrorCode.ProtocolError || task.Error.errorCode == ErrorCode.BTNetworkError)
                    {
                        if (taskRtTimesDic.ContainsKey(task.GUID) && taskRtTimesDic[task.GUID] >= AutoResumeTaskTimes)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        private Action<ICollection<string>> onRemoveTaskCallback;

        /// <summary>
        /// The params array is what listeners receive as the ICollection of removed GUIDs.
        /// </summary>
        private void InvokeRemoveTasksCallback(params string[] taskIDs)
        {
            if (onRemoveTaskCallback != null)
            {
                onRemoveTaskCallback(taskIDs);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool AddTask(ITask task, int priorityLevel, PeerPriority priority)
        {
            if (task == null)
            {
                return false;
            }

            // A task added to a paused level, or while everything is paused, is paused before it
            // is queued.
            if (isPauseAll || pausePriorities.Contains(priorityLevel))
            {
                task.Pause();
            }

            if (taskDic.ContainsKey(priorityLevel))     //  已经添加任务
            {
                List<ITask> tasks = taskDic[priorityLevel];
                // Duplicates are checked by GUID within this level only. The same GUID at another
                // level is not looked for.
                if (tasks.Find(item => item.GUID == task.GUID) == null)
                {
                    if (priority == PeerPriority.Lowest)     //  常规 --> 放到队尾
                    {
                        tasks.Add(task);
                    }
                    else  // 插队 --> 放到队首
                    {
                        tasks.Insert(0, task);
                    }
                    task.OnPriorityChanged(priorityLevel, priority);
                    return true;
                }
                return false;
            }
            else  //  待添加任务
            {
                taskDic.Add(priorityLevel, new List<ITask>() { task });
                task.OnPriorityChanged(priorityLevel, priority);
                priorityList.Add(priorityLevel);
                // For example, with levels [1, 5], adding level 3 gives [1, 3, 5].
                priorityList.Sort();
                return true;
            }
        }

        /// <summary>
        /// Pauses the first task found with this GUID and moves it to the tail of its list, so the
        /// others at its level are reached first.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool PauseTask(string taskID)
        {
            foreach (var priority in taskDic.Keys)
            {
                List<ITask> tasks = taskDic[priority];
                ITask task = tasks.Find(item => item.GUID == taskID);
                if (task != null)
                {
                    if (task.State != TaskState.Pause)
                    {
                        task.Pause();
                    }

                    tasks.Remove(task);
                    tasks.Add(task);
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool PauseTasks(int priorityLevel)
        {
            // The mark stays even if the level has no tasks, so tasks added to it later arrive
            // paused.
            if (!pausePriorities.Contains(priorityLevel))
            {
                pausePriorities.Add(priorityLevel);
            }

            if (taskDic.ContainsKey(priorityLevel))
            {
                foreach (var task in taskDic[priorityLevel])
                {
                    if (task.State != TaskState.Pause)
                    {
                        task.Pause();
                    }
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool PauseTasks()
        {
            // The flag also makes AddTask pause new tasks until ResumeTasks clears it.
            isPauseAll = true;
            foreach (var tasks in taskDic.Values)
            {
                foreach (var task in tasks)
                {
                    if (task.State != TaskState.Pause)
                    {
                        task.Pause();
                    }
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ResumeTask(string taskID)
        {
            foreach (var priority in taskDic.Keys)
            {
                ITask task = taskDic[priority].Find(item => item.GUID == taskID);
                if (task != null)
                {
                    if (task.State == TaskState.Pause)
                    {
                        // Pause becomes Block so the dispatch pass resumes the task when it gets a
                        // slot. The method returns true for any task found, paused or not.
                        task.Block();
                    }
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ResumeTasks(int priorityLevel)
        {
            if (pausePriorities.Contains(priorityLevel))
            {
                // The mark is cleared even when the level has no list, in which case the method
                // returns false.
                pausePriorities.Remove(priorityLevel);
            }

            if (taskDic.ContainsKey(priorityLevel))
            {
                foreach (var task in taskDic[priorityLevel])
                {
                    if (task.State == TaskState.Pause)
                    {
                        task.Block();
                    }
                }
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ResumeTasks()
        {
            // Levels still in pausePriorities stay skipped by the dispatch pass. Their tasks move
            // to Block but are not resumed until ResumeTasks is called for that level.
            isPauseAll = false;
            foreach (var tasks in taskDic.Values)
            {
                foreach (var task in tasks)
                {
                    if (task.State == TaskState.Pause)
                    {
                        task.Block();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Always returns true, found or not. A level left empty is dropped by a later dispatch
        /// pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RemoveTask(string taskID)   //  正在运行的任务stop,为了能让任务停止 还得StopTask(内存查询)
        {
            foreach (var priority in taskDic.Keys)
            {
                List<ITask> tasks = taskDic[priority];
                ITask task = tasks.Find(item => item.GUID == taskID);
                if (task != null)
                {
                    task.Stop();

                    tasks.Remove(task);
                    taskRtTimesDic.Remove(task.GUID);

                    InvokeRemoveTasksCallback(task.GUID);
                    break;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RemoveTasks(int priorityLevel)
        {
            // Stops every task at the level, drops the level, and reports all their GUIDs in one
            // callback. Any pause mark on the level stays.
            if (priorityList.Contains(priorityLevel))
            {
                List<string> removeTaskIds = new List<string>();
                foreach (var task in taskDic[priorityLevel])
                {
                    task.Stop();

                    taskRtTimesDic.Remove(task.GUID);
                    removeTaskIds.Add(task.GUID);
                }
                taskDic.Remove(priorityLevel);
                priorityList.Remove(priorityLevel);

                InvokeRemoveTasksCallback(removeTaskIds.ToArray());
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RemoveTasks()
        {
            // The callback is called even when there was nothing to remove. isPauseAll and
            // pausePriorities are left unchanged.
            List<string> removeTaskIds = new List<string>();
            foreach (var tasks in taskDic.Values)
            {
                foreach (var task in tasks)
                {
                    task.Stop();
                    removeTaskIds.Add(task.GUID);
                }
            }
            taskDic.Clear();
            priorityList.Clear();
            taskRtTimesDic.Clear();

            InvokeRemoveTasksCallback(removeTaskIds.ToArray());
            return true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool AddCallbackToTask<T>(string taskID, Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            foreach (int priority in taskDic.Keys)
            {
                ITask task = taskDic[priority].Find(item => item.GUID == taskID);
                // A task already Finished or Stop gets no callbacks, and the search moves on to
                // the other levels.
                if (task != null && task.State != TaskState.Finished && task.State != TaskState.Stop)
                {
                    task.AddCallback(progressCallback, finishedCallback, errorCallback);
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RemoveCallbackFromTask<T>(string taskID, Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            foreach (int priority in taskDic.Keys)
            {
                ITask task = taskDic[priority].Find(item => item.GUID == taskID);
                if (task != null)
                {
                    task.RemoveCallback(progressCallback, finishedCallback, errorCallback);
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterRemoveTaskCallback(Action<ICollection<string>> callback)
        {
            // Several listeners can register. Each removal invokes them all with the same GUID
            // array.
            onRemoveTaskCallback += callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UnregisterRemoveTaskCallback(Action<ICollection<string>> callback)
        {
            onRemoveTaskCallback -= callback;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool SetTaskPriority(string taskID, int priorityLevel, PeerPriority priority)
        {
            foreach (int key in taskDic.Keys)
            {
                List<ITask> tasks = taskDic[key];
                ITask task = tasks.Find(item => item.GUID == taskID);
                if (task != null)
                {
                    tasks.Remove(task);
                    // Returns straight after changing taskDic, so the enumeration of its keys does
                    // not continue. The lock is reentrant, so calling the synchronized AddTask
                    // from here does not block. Moving a task to another priority also goes
                    // through AddTask's paused-level check and its head or tail placement.
                    return AddTask(task, priorityLevel, priority);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the GUID is not held at any level.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool CheckErrorTaskCanResume(string taskID)
        {
            foreach (int key in taskDic.Keys)
            {
                ITask task = taskDic[key].Find(item => item.GUID == taskID);
                if (task != null)
                {
                    return CheckErrorTaskCanResume(task);
                }
            }

            return false;
        }
    }
}
