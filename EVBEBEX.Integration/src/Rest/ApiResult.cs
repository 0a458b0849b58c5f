/*
 * Wraps an HTTP response with its status, a success flag and an error message, and lets callers
 * read the body as a typed object or as text. Build creates an instance, mapping a null response
 * to InternalServerError, code 0 and no success. Both Read methods catch any exception, store its
 * text in Message and return null. Disposing releases the wrapped response, so the body must be
 * read first.
 */
namespace EVBEBEX.Integration.Rest
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class ApiResult : System.IDisposable
    {
        public HttpStatusCode HttpStatus { get; set; }

        public int HttpCode { get; set; }

        public bool Succes { get; set; }

        public string Message { get; set; }

        public HttpResponseMessage Response { get; set; }

        /// <summary>
        /// Returns null when there is no response or deserializing fails; a failure overwrites any
        /// message that Build stored.
        /// </summary>
        public async Task<T> Read<T>() where T : class
        {
            try
            {
                if (this.Response != null)
                {
                    return await this.Response.Content.ReadAsAsync<T>();
                }
            }
            catch (System.Exception ex)
            {
                this.Message = ex.Message;
            }

            return default;
        }

        public async Task<string> Read()
        {
            try
            {
                if (this.Response != null)
                {
                    return await this.Response.Content.ReadAsStringAsync();
                }
            }
            catch (System.Exception ex)
            {
                this.Message = ex.Message;
            }

            return default;
        }

        /// <summary>
        /// For example, a 404 response gives HttpStatus NotFound, HttpCode 404 and Succes false.
        /// </summary>
        public static ApiResult Build(HttpResponseMessage httpResponse, string errorMessage = null) => new ApiResult()
        {
            HttpStatus = httpResponse != null ? httpResponse.StatusCode : HttpStatusCode.InternalServerError,
            HttpCode = httpResponse != null ? (int)httpResponse.StatusCode : 0,
            Response = httpResponse,
            Succes = httpResponse != null ? httpResponse.IsSuccessStatusCode : false,
            Message = errorMessage
        };

        #region IDisposable Support

        private bool disposedValue;

        /// <summary>
        /// Only an explicit Dispose disposes the response and clears Message; the finalizer path
        /// just drops the reference. The disposedValue flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        this.Response?.Dispose();
                    }
                    finally
                    {
                        this.Message = null;
                    }
                }

                this.Response = null;
                this.disposedValue = true;
            }
        }

        ~ApiResult()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza em Dispose(bool disposing) acima.
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
