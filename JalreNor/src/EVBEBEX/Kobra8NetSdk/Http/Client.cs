/*
 * Sends blocking HTTP GET and POST requests through a new WebClient for each call. It wraps either
 * the response body or the exception message in a RequestResult, so callers check Success instead
 * of catching.
 */
using System;
using System.Net;
using System.Net.Http;

namespace EVBEBEX.Kobra8NetSdk.Http
{
    public class Client
    {
        public RequestResult RequestGet(string url)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // DownloadString returns the whole response body as a string; a non-success
                    // status surfaces as a WebException.
                    return RequestResult.BuildSuccess(wc.DownloadString(url));
                }
            }
            catch (WebException ex)
            {
                return RequestResult.BuildError(ex.Message);
            }
            catch (Exception ex)
            {
                return RequestResult.BuildError(ex.Message);
            }
        }

        public RequestResult RequestPost(string url, string data)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // UploadString sends data as the request body using POST.
                    return RequestResult.BuildSuccess(wc.UploadString(url, data));
                }
            }
            catch (WebException ex)
            {
                return RequestResult.BuildError(ex.Message);
            }
            catch (Exception ex)
            {
                return RequestResult.BuildError(ex.Message);
            }
        }
    }
}
