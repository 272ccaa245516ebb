// Stand-in for the maker's VLabInterface library: the error codes and error record shared by the
// lab libraries, and the mapping of the web-request library's int error codes. Written from the
// callers in src/; not the maker's code.
using System;

namespace VLabInterface
{
    /// <summary>
    /// Error codes reported through ErrorInfo.
    /// </summary>
    public enum ErrorCode
    {
        Unknow,
        ArgIsNullOrEmpty,
        ArguException,
        BTNetworkError,
        ProtocolError,
        CallbackDataError,
        EnterDataError,
        ExtraError,
        InvalidParameter,
        LocalDownNoSpace,
        LocalIOError,
        NetError,
        NetTimeout,
        NullReferenceException,
        ParamsInvalid,
        RemoteResourceInvalid,
        ResLocalFileNotFound,
        ResLocalPathInvalid,
        ResNoEnoughSpace,
        ResourceError,
        ResourceNotRequested,
        ServerResponseError,
        UnknownException,
        VLabInternal,
    }

    /// <summary>
    /// A mutable error record; handlers may rewrite the message before passing it on.
    /// </summary>
    public class ErrorInfo
    {
        public ErrorCode errorCode;
        public string errorMessage;

        public ErrorInfo()
        {
        }

        public ErrorInfo(ErrorCode errorCode, string errorMessage)
        {
            this.errorCode = errorCode;
            this.errorMessage = errorMessage;
        }
    }

    /// <summary>
    /// The web-request library reports its errors as the int value of an ErrorCode.
    /// </summary>
    public static class ErrorCoder
    {
        public static ErrorCode ResolveErrorCode(int errorCode)
        {
            return Enum.IsDefined(typeof(ErrorCode), errorCode) ? (ErrorCode)errorCode : ErrorCode.Unknow;
        }
    }
}
