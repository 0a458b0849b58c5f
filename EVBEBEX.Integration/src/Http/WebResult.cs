using System;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Integration.Http
{
    /// <summary>
    /// Holds one call's outcome: a success flag, the raw response body and an error text, with
    /// TryRead to parse the body as JSON.
    /// </summary>
    public class WebResult : IDisposable
    {
        private bool succes;
        private string message;
        private string response;
        private bool isItDispossed;

        public bool Succes { get => succes; set => succes = value; }

        public string Message { get => message; set => message = value; }

        public string Response { get => response; set => response = value; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WebResult Build(bool success, string result = null, string error = null)
        {
            // The result text goes to Response and the error text to Message, and both default to
            // null.
            return new WebResult
            {
                Succes = success,
                Response = result,
                Message = error
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryRead<T>(out T value) where T : class
        {
            // The out value is set first so that each exit path, including the catch, leaves it
            // defined.
            value = default(T);
            try
            {
                if (!string.IsNullOrWhiteSpace(Response))
                {
                    value = JsonConvert.DeserializeObject<T>(Response);
                }
                // A blank Response or a body of JSON null gives false and leaves Message as it
                // was.
                return value != null;
            }
            catch (Exception ex)
            {
                // A parse failure replaces any existing Message with the exception text.
                Message = ex.Message;
                return false;
            }
        }
        #region Destructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call clears; later calls return at once.
            if (isItDispossed)
            {
                return;
            }

            // Both fields are cleared the same way whether the call comes from Dispose or the
            // finalizer.
            Response = null;
            Message = null;

            isItDispossed = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~WebResult()
        {
            Dispose(false);
        }

        #endregion
    }
}
