/*
 * Calls one- or two-argument callbacks on behalf of other code, ignoring a null callback and
 * logging, rather than rethrowing, any exception the callback throws.
 */
using System;

namespace VLabResource
{
    /// <summary>
    /// 委托辅助方法
    /// </summary>
    public static class DelegateHelper
    {
        public static void InvokeAction<T>(Action<T> callback, T info)
        {
            if (null == callback)
            {
                return;
            }
           
            // The exception is logged with its message and stack trace and then swallowed, so the
            // caller carries on as if the callback had returned.
            try
            {
                callback(info);
            }
            catch (Exception ex)
            {
                LogUtility.LogError("[DelegateHelper] InvokeAction Error in callback code: {0}\n{1}", ex.Message, ex.StackTrace);
            }

        }

        public static void InvokeAction<T, K>(Action<T, K> callback, T info1, K info2)
        {
            if (null == callback)
            {
                return;
            }
            try
            {
                callback(info1, info2);
            }
            catch (Exception ex)
            {
                LogUtility.LogError("[DelegateHelper] InvokeActionError in callback code: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }      
    }
}
