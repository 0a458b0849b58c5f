/*
 * Carries one fetch outcome: access accepted, more data pending, and the records received.
 */
using System.Collections.Generic;

namespace EVBEBEX.Service1c.Client
{
    public class LoadDataResponse
    {
        public bool IsAuthenticated { get; set; }
        public bool HasMore { get; set; }
        public List<Service1cDataModel> Data { get; set; }

        public LoadDataResponse()
        {
            // Starts as an empty list, so a response with no body read still has no records rather
            // than null.
            Data = new List<Service1cDataModel>();
        }
    }
}
