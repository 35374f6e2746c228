/*
 * Exposes a single Status action that looks up a long-running job's status by job id through the
 * shared LongRunningJobsService instance.
 */
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using System.Web.Http;
using SelbeLix.Operations.Common;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class LongRunningJobsController : ApiController
    {
        [HttpGet]
        [ActionName("Status")]
        public LongRunningJobStatus GetStatus(string subscriptionId, string jobId)
        {
            return LongRunningJobsService.Instance.GetJobStatus(jobId);
        }
    }
}
