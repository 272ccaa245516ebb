/*
 * Manages IIntMndDownTask items by their Key. Every member except SetTaskPriority also takes a
 * related task GUID. StartTask, BlockTask, PauseTask and ResumeTask follow ITask's lifecycle
 * calls, and each returns a bool.
 */
using System;
using VLabInterface;

namespace VLabResource
{
	internal interface IIntMndDownTaskManager
	{
		bool AddTask(IIntMndDownTask task, string relateTaskGuid, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null);

		bool StartTask(string key, string relateTaskGuid);

		bool BlockTask(string key, string relateTaskGuid);

		bool PauseTask(string key, string relateTaskGuid);

		bool ResumeTask(string key, string relateTaskGuid);

		/// <summary>
		/// Accepts the same three optional callbacks as AddTask, all of which default to null.
		/// </summary>
		bool RemoveTask(string key, string relateTaskGuid, Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null);

		bool SetTaskPriority(string key, int priorityLevel, PeerPriority priority);
	}
}
