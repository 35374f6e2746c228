using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Xunit;

namespace SelbeLix.Tests
{
    // The vConnect web API (050), its controllers hosted in-process through Web API's pipeline. The
    // app's own routes are hidden behind ResourceStringDecoder, so the tests give the pipeline a plain
    // {controller}/{action} route.
    public class VConnectApiTests
    {
        static HttpClient Client()
        {
            // Web API looks for controllers in the loaded assemblies: load the app's.
            Assert.NotNull(typeof(LongRunningJobsController).Assembly);
            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("test", "test/{controller}/{action}");
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        [Fact]
        public void LongRunningJob_StatusFollowsTheJob()
        {
            var job = LongRunningJobsService.Instance.CreateNewJob("sub-jobs");
            LongRunningJobsService.Instance.UpdateProgress(job.JobId, 40);
            using (var client = Client())
            {
                var url = "test/LongRunningJobs/Status?subscriptionId=sub-jobs&jobId=" + Uri.EscapeDataString(job.JobId);
                var running = client.GetAsync(url).Result;
                Assert.Equal(HttpStatusCode.OK, running.StatusCode);
                var status = running.Content.ReadAsAsync<LongRunningJobStatus>().Result;
                Assert.False(status.IsComplete);
                Assert.Equal(40, status.ProgressPercentage);

                LongRunningJobsService.Instance.UpdateProgress(job.JobId, 80, new { Vm = "vm-7" });
                status = client.GetAsync(url).Result.Content.ReadAsAsync<LongRunningJobStatus>().Result;
                Assert.Equal(80, status.ProgressPercentage);
                Assert.Contains("vm-7", status.DataJson);
            }
        }
    }
}
