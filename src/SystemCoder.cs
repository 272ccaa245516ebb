/*
 * Maps an exception to a platform ErrorInfo with an error code chosen by exception type and the
 * exception's message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace VLabResource
{
    internal sealed class SystemCoder
    {
        public const string CHECK_INVALID_PATH_CHARS = "CheckInvalidPathChars";
        
        /// <summary>
        /// 解析内建错误类型
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static VLabInterface.ErrorInfo ResolveInfo(Exception ex)
        {
            if (null == ex)
            {
                return new VLabInterface.ErrorInfo(VLabInterface.ErrorCode.ExtraError, "Unknown error.");
            }
            // Only one level is unwrapped: an exception with an inner one is classified and
            // reported by that inner exception.
            if (null != ex.InnerException)
            {
                ex = ex.InnerException;
            }
            // Order matters: PathTooLongException derives from IOException, so it is tested before
            // IOException to map to ArguException rather than LocalIOError.
            VLabInterface.ErrorCode eCode = VLabInterface.ErrorCode.ExtraError;
            // ArgumentException also covers ArgumentNullException and ArgumentOutOfRangeException;
            // types matching no branch stay ExtraError.
            if (ex is ArgumentException)
            {
                eCode = VLabInterface.ErrorCode.ArguException;
            }
            else if (ex is TimeoutException)
            {
                eCode = VLabInterface.ErrorCode.NetTimeout;
            }
            else if (ex is WebException || ex is SocketException)
            {
                eCode = VLabInterface.ErrorCode.NetError;
            }
            else if (ex is PathTooLongException)
            {
                eCode = VLabInterface.ErrorCode.ArguException;
            }
            else if (ex is IOException)
            {
                eCode = VLabInterface.ErrorCode.LocalIOError;
            }

            return new VLabInterface.ErrorInfo(eCode, ex.Message);
        }

    }

}
