using System;
using System.Collections.Generic;
using VLabInterface;
using VLabPlatform.Single;

namespace VLabResource
{
    /// <summary>
    /// 中间文件下载管理器
    /// </summary>
    internal sealed class IntMndDownTaskManager : Singleton<IntMndDownTaskManager>, IIntMndDownTaskManager
    {
        private System.Threading.Thread thread;

        /// <summary>
        /// Shared downloads are keyed by Key so that several outer tasks reuse one download instead
        /// of fetching the same file twice.
        /// </summary>
        private Dictionary<string, IIntMndDownTask> mndTasks = new Dictionary<string, IIntMndDownTask>();     // Key -> MndTask

        /// <summary>
        /// Every outer task GUID that still wants this download; when the list is empty the
        /// dispatch loop stops and drops the download.
        /// </summary>
        private Dictionary<string, List<string>> mndTaskRefers = new Dictionary<string, List<string>>();        // Key -> Task引用Id列表 

        /// <summary>
        /// The subset of referring GUIDs that currently want the download running, used to decide
        /// when a pause or block may reach the shared task.
        /// </summary>
        private Dictionary<string, List<string>> mndTaskActiveRefers = new Dictionary<string, List<string>>();   // Key -> Task工作引用Id列表

        /// <summary>
        /// Mirrors the dictionary keys in insertion order so the dispatch loop can walk by index
        /// and step back after a removal.
        /// </summary>
        private List<string> mndTaskKeys = new List<string>();     //  保存Key便于遍历

        private object locker = new object();                       // 加锁
        private IntMndDownTaskManager()
        {
            // Background thread so the endless dispatch loop never keeps the process alive on
            // exit.
            thread = new System.Threading.Thread(Update) { IsBackground = true };
            thread.Start();
        }

        private void Update()
        {
            while (true)
            {
                DispatchTasks();

                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Runs on the background thread and walks mndTaskKeys by index; each removal shrinks the
        /// list, so i is stepped back to avoid skipping the next key. The collections are read and
        /// changed only under the lock, which is not held while a task is started or resumed, so
        /// that its callbacks run outside it.
        /// </summary>
        private void DispatchTasks()
        {
            lock (locker)
            for (int i = 0; i < mndTaskKeys.Count; i++)
            {
                string key = mndTaskKeys[i];
                IIntMndDownTask task = mndTasks[key];

                // No outer task refers to this download any more, so it is stopped before being
                // dropped.
                if (mndTaskRefers[key].Count == 0)
                {
                    task.Stop();
                    RemoveMndTask(key);
                    i--;
                }
                else
                {
                    // A finished or stopped download is dropped while it still has referrers; a
                    // later AddTask with the same key then creates a new entry.
                    if (task.State == TaskState.Finished || task.State == TaskState.Stop)
                    {
                        RemoveMndTask(key);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// All four collections are filled together so that a key present in mndTasks is always
        /// present in the other three.
        /// </summary>
        private void AddMndTask(IIntMndDownTask task, string relateTaskGuid)
        {
            lock (locker)
            {
                mndTasks.Add(task.Key, task);
                mndTaskRefers.Add(task.Key, new List<string>() { relateTaskGuid });
                mndTaskActiveRefers.Add(task.Key, new List<string>());
                mndTaskKeys.Add(task.Key);
            }
        }

        private void RemoveMndTask(string taskKey)
        {
            lock (locker)
            {
                mndTasks.Remove(taskKey);
                mndTaskRefers.Remove(taskKey);
                mndTaskActiveRefers.Remove(taskKey);
                mndTaskKeys.Remove(taskKey);
            }
        }

        /// <summary>
        /// Concatenates the hash codes of url and saveFile, e.g. "12345" and "-678" give
        /// "12345-678"; with both empty the key is an empty string, which AddTask rejects.
        /// </summary>
        private string ResolveMndKey(string url, string saveFile)
        {
            string key = string.Empty;
            if (!string.IsNullOrEmpty(url))
            {
                key += url.GetHashCode();
            }
            if (!string.IsNullOrEmpty(saveFile))
            {
                key += saveFile.GetHashCode();
            }

            return key;
        }

        /// <summary>
        /// Returns false only for a null task or empty key; a second task with the key of a download
        /// still held and not finished or stopped is not stored, only its callbacks and referrer are
        /// attached to that download. A finished or stopped one is replaced.
        /// </summary>
        public bool AddTask(IIntMndDownTask task, string relateTaskGuid,
            Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            if (task == null || string.IsNullOrEmpty(task.Key))
            {
                return false;
            }

            IIntMndDownTask held;
            lock (locker)
            if (mndTasks.TryGetValue(task.Key, out held) && held.State != TaskState.Finished && held.State != TaskState.Stop)
            {
                mndTasks[task.Key].AddCallback(progressCallback, finishedCallback, errorCallback);

                if (!mndTaskRefers[task.Key].Contains(relateTaskGuid))
                {
                    mndTaskRefers[task.Key].Add(relateTaskGuid);
                }
            }
            else
            {
                RemoveMndTask(task.Key);
                task.AddCallback(progressCallback, finishedCallback, errorCallback);
                AddMndTask(task, relateTaskGuid);
            }

            return true;
        }

        /// <summary>
        /// Records the caller as an active referrer, then starts an idle download or resumes one in
        /// any other state.
        /// </summary>
        public bool StartTask(string key, string relateTaskGuid)
        {
            IIntMndDownTask task = null;
            lock (locker)
            if (mndTasks.ContainsKey(key))
            {
                if (!mndTaskActiveRefers[key].Contains(relateTaskGuid))
                {
                    mndTaskActiveRefers[key].Add(relateTaskGuid);
                }
                task = mndTasks[key];
            }

            if (task == null)
            {
                return false;
            }
            if (task.State == TaskState.Idle)
            {
                return task.Start();
            }
            return task.Resume();
        }

        /// <summary>
        /// Returns true even when the key is unknown, so callers cannot tell a missing download
        /// from a blocked one.
        /// </summary>
        public bool BlockTask(string key, string relateTaskGuid)
        {
            lock (locker)
            if (mndTasks.ContainsKey(key))
            {
                mndTaskActiveRefers[key].Remove(relateTaskGuid);

                // The shared download is blocked only once no active referrer remains, so other
                // callers that still want it keep it running.
                if (mndTasks[key].State != TaskState.Block && mndTaskActiveRefers[key].Count <= 0)      //  考虑到正在请求的情况
                {
                    return mndTasks[key].Block();
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as BlockTask: pausing reaches the shared download only when no active referrer
        /// is left.
        /// </summary>
        public bool PauseTask(string key, string relateTaskGuid)
        {
            lock (locker)
            if (mndTasks.ContainsKey(key))
            {
                mndTaskActiveRefers[key].Remove(relateTaskGuid);

                if (mndTasks[key].State != TaskState.Pause && mndTaskActiveRefers[key].Count <= 0)      //  考虑到正在请求的情况
                {
                    return mndTasks[key].Pause();
                }
            }

            return true;
        }

        public bool ResumeTask(string key, string relateTaskGuid)
        {
            IIntMndDownTask task = null;
            lock (locker)
            if (mndTasks.ContainsKey(key))
            {
                if (!mndTaskActiveRefers[key].Contains(relateTaskGuid))
                {
                    mndTaskActiveRefers[key].Add(relateTaskGuid);
                }
                task = mndTasks[key];
            }
            return task != null && task.Resume();
        }

        /// <summary>
        /// Detaches only the given callbacks and referrer; the download itself is stopped later by
        /// the dispatch loop once no referrers remain.
        /// </summary>
        public bool RemoveTask(string key, string relateTaskGuid,
            Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
        {
            lock (locker)
            if (mndTasks.ContainsKey(key))
            {
                mndTasks[key].RemoveCallback(progressCallback, finishedCallback, errorCallback);
                mndTaskRefers[key].Remove(relateTaskGuid);
                mndTaskActiveRefers[key].Remove(relateTaskGuid);
            }

            return true;
        }

        public bool SetTaskPriority(string key, int priorityLevel, PeerPriority priority)
        {
            lock (locker)
            if (mndTasks.ContainsKey(key))
            {
                mndTasks[key].OnPriorityChanged(priorityLevel, priority);
                return true;
            }

            return false;
        }
    }
}
