/*
 * Schedules ITask instances under a two-part priority, made of an int level and a PeerPriority. It
 * exposes MaxRunCount, an AutoResumeTask flag and an AutoResumeTaskTimes count as settable
 * properties. Pause, resume and remove each come in three forms: by task ID, by priorityLevel, or
 * with no argument.
 */
using System;
using System.Collections.Generic;
using VLabInterface;

namespace VLabResource
{
	internal interface ITaskManager
	{
		int MaxRunCount { get; set; }
		bool AutoResumeTask { get; set; }
		int AutoResumeTaskTimes { get; set; }

		/// <summary>
		/// The same int level and PeerPriority pair is taken again by SetTaskPriority when a task's
		/// priority changes.
		/// </summary>
		bool AddTask(ITask task, int priorityLevel, PeerPriority priority);

		bool PauseTask(string taskID);
		bool PauseTasks(int priorityLevel);
		bool PauseTasks();

		bool ResumeTask(string taskID);
		bool ResumeTasks(int priorityLevel);
		bool ResumeTasks();

		bool RemoveTask(string taskID);
		bool RemoveTasks(int priorityLevel);
		bool RemoveTasks();

		bool AddCallbackToTask<T>(string taskID, Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null);
		bool RemoveCallbackFromTask<T>(string taskID, Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null);

		void RegisterRemoveTaskCallback(Action<ICollection<string>> callback);
		void UnregisterRemoveTaskCallback(Action<ICollection<string>> callback);

		bool SetTaskPriority(string taskID, int priorityLevel, PeerPriority priority);

		bool CheckErrorTaskCanResume(string taskID);
	}
}
