/*
 * Holds the outcome of one request: a success flag with the body text, or an error message; the
 * setters are internal, so outside code gets results only through the factory methods.
 */
namespace EVBEBEX.Kobra8NetSdk.Http
{
    public class RequestResult 
    {
        public bool Success { get; internal set; }
        public string Data { get; internal set; }

        public string Error { get; internal set; }

        /// <summary>
        /// Empty strings keep Data and Error non-null, so an error result still has an empty Data.
        /// </summary>
        public RequestResult()
        {
            Data = string.Empty;
            Success = false;
            Error = string.Empty;
        }

        public static RequestResult BuildSuccess(string data)
        {
            RequestResult result = new RequestResult();
            result.Success = true;
            result.Data = data;
            return result;
        }

        public static RequestResult BuildError(string errorm_message)
        {
            RequestResult result = new RequestResult();
            result.Error = errorm_message;
            return result;
        }


    }
}
