/*
 * A base for tasks that carry a priority level, priority and timeout given at construction.
 * OnPriorityChanged only records new values in the inherited priorityLevel and priority fields and
 * acts on nothing else.
 */
using System;
using VLabInterface;

namespace VLabResource
{
    /// <summary>
    /// 外部中间文件任务基类
    /// </summary>
    internal abstract class ExtMndTask : Task
    {
        /// <summary>
        /// Set only by the longer constructor. The shorter one leaves it at 0.
        /// </summary>
        protected int timeOut;
        public override void OnPriorityChanged(int priorityLevel, PeerPriority priority)
        {
            this.priorityLevel = priorityLevel;
            this.priority = priority;
        }

        protected ExtMndTask(IVLabResContext context,
            Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {
        }

        protected ExtMndTask(IVLabResContext context,
            int priorityLevel, PeerPriority priority, int timeOut,
            Action<float> progressCallback = null, Action<object> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            : base(context, progressCallback, finishedCallback, errorCallback)
        {
            this.priorityLevel = priorityLevel;
            this.priority = priority;
            this.timeOut = timeOut;
        }
    }
}
