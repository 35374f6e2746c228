/*
 * Returns VM performance metric sets for one subscription and VM over a time window. A missing end
 * time defaults to now, and a missing start time defaults to one hour before the end. The query
 * runs in VMMetricService on a data context opened for the call. Responses are cached on the
 * server for 300 seconds.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.DataContext;
using System;
using System.Collections.Generic;
using System.Web.Http;
using SelbeLix.WAP.Common;
using Microsoft.Rest.Azure.OData;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
using WebAPI.OutputCache;
using ApiDataContracts=SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class TenantMetricsController : VConnectCommonController
    {
        public TenantMetricsController()
        {
        }

        #region VM Metrics

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public List<ResourceMetricSet> GetVMUsageMetrics(string subscriptionId, [FromUri] ApiDataContracts.VM.VMMetricRequest input)
        {
            // ToUniversalTime converts a value whose kind is local or unspecified into UTC; a
            // value already in UTC is left unchanged.
            DateTime endTime = (input.EndTime ?? DateTime.UtcNow).ToUniversalTime();
           

            // An end time within an hour of DateTime.MinValue would make the one-hour subtraction
            // below throw ArgumentOutOfRangeException, so such a request returns an empty list
            // instead.
            if (endTime <= DateTime.MinValue.Add(TimeSpan.FromHours(1)))
            {
                EventLogLogger.LogWarning(string.Format("Ignore too early request. input.EndTime : {0}", input.EndTime));
                return new List<ResourceMetricSet>();
            }

            // Passed to the service empty and not read again in this method.
            Dictionary<string, int> dimensionOffsets = new Dictionary<string, int>();
            DateTime startTime = (input.StartTime ?? endTime.Subtract(TimeSpan.FromHours(1))).ToUniversalTime();

            using (var dataContext = GetDataContext())
            {
                var metricService =new VMMetricService(dataContext);
                return metricService.GetVmPerformanceMetricSets(subscriptionId, input.VMConfigId, startTime, endTime,
                    input.TimeGrain, dimensionOffsets);
            }
         
        }

        #endregion
    }
}
