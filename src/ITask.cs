/*
 * Defines a schedulable unit of work: a GUID, a TaskState, an ErrorInfo, a float progress, three
 * callback events, bool-returning lifecycle controls and a hook for priority changes.
 */
using System;
using VLabInterface;

namespace VLabResource
{
	public interface ITask
	{
		string GUID { get; }

		TaskState State { get; }
		ErrorInfo Error { get; }
		float Progress { get; }

		event Action<float> OnProgressCallback;
		event Action<object> OnFinishedCallback;
		event Action<ErrorInfo> OnErrorCallback;

		bool Start();
		bool Block();
		bool Pause();
		bool Resume();
		bool Stop();
		void OnPriorityChanged(int priorityLevel, PeerPriority priority);
		/// <summary>
		/// The generic T sets the type of the finished callback, while the OnFinishedCallback event
		/// itself carries an object.
		/// </summary>
		void AddCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null);
		void RemoveCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null);
	}
}
