/*
 * A Web API controller that lets agents report their status, heartbeats, logs and command results,
 * and fetch their commands and settings. Every action forwards to one AgentManagerService held in
 * a static field, so all controller instances share it. The first controller constructed creates
 * that service from RepoFactory. Status updates are stamped with the caller's address and the
 * current UTC time, and sorted or filtered log queries are mapped into AgentLogInfo results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.Agent;
using Microsoft.WindowsAzure.Management.Models;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class AgentController : BillingCommonApiController
    {
        /// <summary>
        /// Static, so once it is created, every request and every controller instance uses the same
        /// service.
        /// </summary>
        private static AgentManagerService agentManagerService;

        public AgentController()
        {
            // Each new controller calls this, but the service is only built while the shared field
            // is still null.
            Init();
        }

        private void Init()
        {
            if (agentManagerService != null)
            {
                return;
            }

            try
            {
                // If the constructor throws, the field stays null, so the next controller
                // construction tries again.
                agentManagerService = new AgentManagerService(RepoFactory);
            }
            catch (Exception)
            {
            }
        }

        [HttpPost]
        public void UpdateAgentStatus(AgentInfo agentInfo)
        {
            // Values set by the server overwrite any IP address or update time the agent put in
            // the payload.
            agentInfo.IpAddress = GetClientIp();
            agentInfo.LastUpdatedTime = DateTime.UtcNow;
            agentManagerService.UpdateAgentStatus(agentInfo);
        }

        [HttpPost]
        public void HeartBeat(AgentComponentHeartbeatInfo heartbeatInfo)
        {
            agentManagerService.HeartBeat(heartbeatInfo);
        }

        [HttpPost]
        public void Log(AgentLogInfo logInfo)
        {
            agentManagerService.Log(logInfo);
        }

        [HttpGet]
        public ICollection<AgentCommandInfo> GetCommands(string computerName)
        {
            return agentManagerService.GetCommands(computerName);
        }

        [HttpPost]
        public void UpdateCommandResult(AgentCommandResultInfo result)
        {
            agentManagerService.UpdateCommandResult(result);
        }

        [HttpGet]
        public ICollection<SelbeLix.WAP.Billing.Common.DataContracts.AppSettingInfo> GetAgentSettings(string computerName)
        {
            return agentManagerService.GetAgentSettings(computerName);
        }

        [HttpGet]
        public ICollection<AgentComponentHeartbeatInfo> GetAgentHeartbeats()
        {
            // Passes null and 1000 straight to the service, the same arguments GetAgentLogs uses.
            return agentManagerService.GetAgentHeartbeats(null, 1000);
        }

        [HttpGet]
        public ICollection<AgentInfo> GetAgents()
        {
            return agentManagerService.GetAgents();
        }

        [HttpGet]
        public ICollection<AgentLogInfo> GetAgentLogs()
        {
            return agentManagerService.GetAgentLogs(null, 1000);
        }

        [HttpGet]
        [ActionName("AgentLogs")]
        public QueryResult<AgentLogInfo> GetSortedAndFilteredAgentLogs([FromUri]Query gridOptions)
        {
            // The service returns IAgentLogData items, and each is copied field by field into an
            // AgentLogInfo.
            QueryResult<Common.Agent.IAgentLogData> qr = agentManagerService.GetSortedAndFilteredAgentLogs(gridOptions);
            Microsoft.WindowsAzure.Management.Models.QueryResult<AgentLogInfo> qres = new QueryResult<AgentLogInfo>();
            List<AgentLogInfo> als = new List<AgentLogInfo>();

            foreach (SelbeLix.WAP.Billing.Common.Agent.IAgentLogData cals in qr.items)
            {
                AgentLogInfo al = new AgentLogInfo
                {
                    Id = cals.Id,
                    ComponentId = cals.ComponentId,
                    ComputerName = cals.ComputerName,
                    LogLevelString = cals.LogLevelString,
                    Message = cals.Message,
                    Timestamp = cals.Timestamp
                };
                als.Add(al);
            }
            qres.items = als;
            // Both totals are copied from the service's result, not counted from the list, so
            // paging figures match the service's query.
            qres.totalCount = qr.totalCount;
            qres.filteredTotalCount = qr.filteredTotalCount;
            return qres;
        }

        /// <summary>
        /// Finds the caller's address from the web-hosting context in the request properties, or
        /// else from HttpContext.Current, and returns null when neither is available.
        /// </summary>
        private string GetClientIp(HttpRequestMessage request = null)
        {
            // With no argument, the controller's own current request is used.
            request = request ?? Request;

            // Web-hosting  
            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                return ((HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.UserHostAddress;
            }

            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Request.UserHostAddress;
            }
            return null;
        }
    }

}
