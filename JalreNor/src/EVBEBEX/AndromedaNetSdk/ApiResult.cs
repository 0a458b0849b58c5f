/*
 * Represents the outcome of an API call as a result kind, a message and a numeric error code, with
 * a generic subclass that also carries a data payload. Static factories build error,
 * unknown-status and success results, and two shared instances for success and not-authorised are
 * created once in the static constructor.
 */
using System;

namespace EVBEBEX.AndromedaNetSdk
{
    public class ApiResult
    {
        public enum ResultType
        {
            /// <summary>
            /// None is zero and marks statuses that match no named kind.
            /// </summary>
            None,
            Success = 200,
            Created = 201,
            Error = 400,
            NotAuth = 403
        }

        public static readonly ApiResult Succes;
        public static readonly ApiResult NotAuth;
        public ResultType Type { get; set; }
        public string Message { get; set; }
        public int ErrorCode { get; set; }
        public static ApiResult UnknownResult(System.Net.HttpStatusCode code, string message="")
        {
            // The HTTP status keeps its integer value, so HttpStatusCode.NotFound becomes
            // ErrorCode 404.
            return new ApiResult() { ErrorCode = (int)code, Message = message, Type = ResultType.None };
        }
        public static ApiResult ErrorResult(int code, string message="")
        {
            return new ApiResult() { ErrorCode = code, Message = message, Type = ResultType.Error };
        }
        public static ApiResult<T> Success<T>(T data)
        {
            return new ApiResult<T> { Type=ApiResult.ResultType.Success, Data = data};
        }
        public ApiResult()
        {
            // Message starts empty rather than null, including for results built without a
            // message.
            Message = String.Empty;
        }

        static ApiResult()
        {
            Succes = new ApiResult() { Type= ResultType.Success };
            NotAuth = new ApiResult() { Type = ResultType.NotAuth };
        }
    }

    public class ApiResult<T>:ApiResult
    {
        public T Data { get; set; }
    }
}
