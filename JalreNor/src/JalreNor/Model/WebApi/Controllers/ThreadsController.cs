/*
 * Serves input and output thread states as GET endpoints under the threads route, all guarded by
 * the API key filter. The controller gets its thread state service from the shared WebApiServices
 * factory. Each action passes the service result straight to Ok, so the JSON settings from startup
 * shape the response.
 */
using JalreNor.Model.Threads;
using System.Web.Http;

namespace JalreNor.Model.WebApi.Controllers
{
    [ApiKeyFilter]
    [RoutePrefix("threads")]
    public class ThreadsController : ApiController
    {
        private readonly IThreadStateService _threadStateService;

        public ThreadsController()
        {
            // WebApiServices.CreateInstance must have run before any request builds this
            // controller.
            _threadStateService = WebApiServices.GetInstance().Get<IThreadStateService>();
        }

        /// <summary>
        /// Get all input thread states
        /// </summary>
        /// <accepts>application/json</accepts>
        /// <returns type="IEnumerable<ThreadInputStateDto>"></returns>
        [HttpGet]
        [Route("input")]
        public IHttpActionResult GetInputThreadStates()
        {
            var data = _threadStateService.GetInputStates();
            return Ok(data);
        }

        /// <summary>
        /// Get all output thread states
        /// </summary>
        /// <accepts>application/json</accepts>
        /// <returns type="IEnumerable<ThreadOutputStateDto>"></returns>
        [HttpGet]
        [Route("output")]
        public IHttpActionResult GetOutputThreadStates()
        {
            var data = _threadStateService.GetOutputStates();
            return Ok(data);
        }
    }
}
