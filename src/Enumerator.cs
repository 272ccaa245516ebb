using System;
using System.Collections;
using System.Threading;

namespace VLabResource
{
    /// <summary>
    /// 枚举器
    /// </summary>
    internal sealed class Enumerator
    {
        /// <summary>
        /// 线程执行
        /// </summary>
        /// <param name="func"></param>
        /// <param name="complete"></param>
        /// <returns></returns>
        public static IEnumerator QueueThread(Func<object> func, Action<object> complete = null)
        {
            // A null func still calls complete, passing a new exception object as the result.
            if (func == null)
            {
                complete?.Invoke(new System.Exception());
                yield break;
            }

            // The worker thread sets isDone after storing result, or the exception func threw, as
            // for a null func; the coroutine polls it once per step until then.
            bool isDone = false;
            object result = null;
            new Thread(() =>
            {
                try
                {
                    result = func.Invoke();
                }
                catch (Exception ex)
                {
                    result = ex;
                }
                isDone = true;
            })
            { IsBackground = true }.Start();

            while (!isDone)
            {
                // Yields one frame per step; complete runs on whatever thread drives this
                // enumerator, not on the worker thread.
                yield return null;
            }

            complete?.Invoke(result);
        }
    }
}
