/*
 * Read-only endpoints over the call log and the operation log. Call logs are queried through a
 * CallLogService, with grid paging options taken from the URI and a filter taken from the body.
 * Operation logs are read directly from the data context. Both actions cache their responses on
 * the server for 300 seconds.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.WindowsAzure.Management.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.DataContext;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class CallLogsController : VConnectCommonController
    {
        public CallLogsController()
        {
        }

        [ActionName("GetCallLogs")]
        [HttpPost]
        [CacheOutput(ServerTimeSpan = 300)]
        public QueryResult<CallLogOut> GetCallLogs([FromUri]Query gridOptions, CallLogFilter callLogFilter)
        {
            // Builds a fresh service per request around the shared repository factory.
            var callLogService = new CallLogService(RepositoryFactory, true);
            return callLogService.GetCallLogs(callLogFilter, gridOptions);
        }

        /// <summary>
        /// Every argument is optional, with lastId defaulting to Int64.MaxValue and top to 100, and
        /// all are passed unchanged to the data context.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        [ActionName("GetOperationLogs")]
        public List<OperationLogInfo> GetOperationLogs(long lastId = Int64.MaxValue, DateTime? fromDateTime = null, DateTime? toDateTime = null, string logLevel = null, string resourceType = null, string resourceId = null, int top = 100)
        {
            // An invalid database setting yields null, not an empty list.
            if (!this.RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            using (var db = GetDataContext())
            {
                var result = db.GetOperationLogs(lastId, fromDateTime, toDateTime, logLevel, resourceType, resourceId, top);
                // Materialised before the context is disposed, since the result cannot be
                // enumerated afterwards.
                return result.ToList();
            }
        }
    }
}
