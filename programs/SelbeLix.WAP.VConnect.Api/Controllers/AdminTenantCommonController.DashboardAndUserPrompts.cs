/*
 * Builds read-only data for the admin and tenant controllers: a dashboard of non-deleted VMs with
 * cores, memory and summed disk capacity, the deployment records of one request, and approval
 * prompts and request summaries from the request management service. Most methods first check the
 * database setting through RepositoryFactory and return null or an empty result when that check
 * fails. The prompt queries share one path: recompute the date window from the repository's
 * approval-days setting, get the management service context, map each prompt with
 * GetPromptInfoOut, then attach deployment request ids.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Web;
using SelbeLix.Api;
using SelbeLix.License;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.VSphere;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.Reporting;
using Trisul.Workflows.RequestManagement.Data.Approval;
using Trisul.Workflows.RequestManagementService;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        protected VMsDashboardDetails GetVMDashboardDetails()
        {
            using (VConnectDataContext dataContext = this.GetDataContext())
            {
                // Deleted VMs are dropped in the query, and the list is materialized before the
                // loop runs one runtime lookup per VM on the same context.
                var allVMs =
                    dataContext.VMConfigDatas
                        .Where(s => s.CurrentState != ResourceConfigState.Deleted).ToList();
                VMsDashboardDetails dashboardData = new VMsDashboardDetails();
                foreach (var virtualMachine in allVMs)
                {
                    var vmProvider = dataContext.GetVMRuntimeData(virtualMachine.Id);
                    long totalStorageAllocated = 0;
                    foreach (
                        IVMRuntimeDevicesData virtualMachineDevice in vmProvider.VMDevices.ToList())
                    {
                        // Adds up each device's CapacityKB custom property; a device whose custom
                        // properties are null adds 0, so two disks of 1048576 and 2097152 give
                        // 3145728.
                        totalStorageAllocated +=
                            virtualMachineDevice.GetCustomProperties()?.
                                TryGetValue(VConnectVSphereConstants.CapacityKB, string.Empty).TryParseLong() ?? 0;
                    }

                    VMDashboardData vmData = new VMDashboardData
                    {
                        VMName = virtualMachine.VMName,
                        SubscriptionId = virtualMachine.SubscriptionId,
                        IsRunning = vmProvider.RuntimePowerState == ResourceRuntimeState.Running,
                        Cores = virtualMachine.ComputeInstance.CPUCores,
                        MemoryMBAllocated = virtualMachine.ComputeInstance.MemoryMB,
                        StorageGBAllocated = totalStorageAllocated,
                    };
                    dashboardData.VirtualMachines.Add(vmData);
                }

                return dashboardData;
            }
        }

        public List<PromptInfoOut> GetPendingUserPrompts(
            string userId,
            DateTime? fromDateTime,
            long? startIndex,
            int? top)
        {
            // Passes Complete as the one excluded state, so prompts in every other state are
            // returned.
            return this.GetUserPrompts(userId, fromDateTime, startIndex, top, PromptState.Complete);
        }

        public List<PromptInfoOut> GetCompletedUserPrompts(string userId, DateTime? fromDateTime, long? startIndex, int? top)
        {
            // Passes Pending as the one excluded state, so prompts in every other state are
            // returned.
            return this.GetUserPrompts(userId, fromDateTime, startIndex, top, PromptState.Pending);
        }

        public virtual List<DeploymentInfoOut> GetDeploymentData(GetDeploymentInput input)
        {
            // An invalid database setting yields an empty list rather than null.
            if (!RepositoryFactory.ValidateDbSetting())
                return new List<DeploymentInfoOut>();
            SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            List<DeploymentInfoOut> result = new List<DeploymentInfoOut>();
            using (VConnectDataContext context = this.GetDataContext())
            {
                // Returns one DeploymentInfoOut per deployment row sharing the input's
                // DeploymentRequestId, or an empty list when none match.
                foreach (var item in context.Deployments.Where(
                    x => x.DeploymentRequestId == input.DeploymentRequestId))
                {
                    DeploymentInfoOut deploymentData = CreateDeploymentInfoOut(item);
                    result.Add(deploymentData);
                }
            }

            return result;
        }

        protected UserRequestsSummary GetUserRequestsSummaryBase(string userId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                // Callers get null when the database setting is invalid but an empty summary when
                // the management service is unavailable, so they must handle both.
                return null;
            }
            
            var managementService = GetRmsContext();
            if (managementService == null)
            {
                EventLogLogger.LogWarning("GetUserPrompts: failed to create management service for get user prompts");
                return new UserRequestsSummary();
            }

            UserRequestsSummary summary = managementService.ManagementDataService.GetUserRequestsSummary(userId);
            return summary;
        }

        public PromptInfoOut GetPromptRequest(long requestFormId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            var managementService = GetRmsContext();
            if (managementService == null)
            {
                EventLogLogger.LogWarning(
                    "GetPromptRequest: failed to create management service for act on prompt");
                return null;
            }

            // Of the prompts for this request form, only the first one still Pending is returned;
            // if none is pending, the result is null.
            PromptRequestData promptRequestData = managementService
                .ManagementDataService.GetPromptRequests(requestFormId).FirstOrDefault(p => p.PromptStatus == PromptState.Pending);

            if (promptRequestData != null)
                return GetPromptInfoOut(promptRequestData);
            return null;
        }

        [SelbeLix.Api.CallLog]
        public List<PromptInfoOut> GetUserPrompts(
            string userId,
            DateTime? fromDateTime,
            long? startIndex,
            int? top,
            params PromptState[] excludeStates)
        {
            try
            {
                // The call-log status messages mark each stage, so the last one written shows
                // where a call stopped.
                UpdateCallLogMessageStatus("GetUserPrompts - Entry");
                if (!RepositoryFactory.ValidateDbSetting())
                {
                    return null;
                }
                using (var repository = RepositoryFactory.Create())
                {
                    int approvalRequestsForPastDays = repository.GetApprovalRequestsForPastDaysSetting();
                    // The caller's fromDateTime is always replaced: with a setting of 30 the
                    // window starts 30 days before the current UTC time.
                    fromDateTime = DateTime.UtcNow.AddDays(-approvalRequestsForPastDays);
                }

                var managementService = GetRmsContext();
                if (managementService == null)
                {
                    EventLogLogger.LogWarning("GetUserPrompts: failed to create management service for get user prompts");
                    // A missing management service gives an empty list, while an invalid database
                    // setting above gives null.
                    return new List<PromptInfoOut>();
                }

                UpdateCallLogMessageStatus("GetUserPrompts - calling ManagementDataService.GetUserPromptRequestsExcludingStates");
                // startIndex and top page the results in the service, and excludeStates removes
                // prompts in the listed states before mapping.
                var promptInfoOutsList = managementService.ManagementDataService
                    .GetUserPromptRequestsExcludingStates(userId, fromDateTime, startIndex, top, excludeStates)
                    .Select(GetPromptInfoOut)
                    .ToList();

                UpdateCallLogMessageStatus("GetUserPrompts  - before ApplyUserInfoOnPromptsInfoOut ");

                // The mapped prompts go through AttachDeploymentRequestIds before they are
                // returned, so results carry their deployment request ids.
                var result = this.AttachDeploymentRequestIds(promptInfoOutsList);
                UpdateCallLogMessageStatus("GetUserPrompts   - end");
                return result;
            }
            catch (Exception ex)
            {
                // Only the stack trace is written to the call log, and the method then returns
                // null.
                UpdateCallLogMessageStatus("GetUserPrompts   - exception--------" +ex.StackTrace);
            }
            return null;
        }

        public List<PromptInfoOut> GetAllUserPrompts(string userId, DateTime? fromDateTime)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            using (var repository = RepositoryFactory.Create())
            {
                int approvalRequestsForPastDays = repository.GetApprovalRequestsForPastDaysSetting();
                // As in GetUserPrompts, the passed fromDateTime is ignored and rebuilt from the
                // approval-days setting.
                fromDateTime = DateTime.UtcNow.AddDays(-approvalRequestsForPastDays);
            }

            var managementService = GetRmsContext();
            if (managementService == null)
            {
                EventLogLogger.LogWarning("GetAllUserPrompts: failed to create management service for get all user prompts");
                return new List<PromptInfoOut>();
            }

            // No states are excluded and paging starts at the service's default with at most 100
            // prompts; the RequestedTime filter then drops any prompt older than the window.
            var promptInfoOutsList = managementService.ManagementDataService
                .GetUserPromptRequestsExcludingStates(userId, fromDateTime, null, 100)
                .Where(p => p.RequestedTime >= fromDateTime)
                .Select(GetPromptInfoOut).ToList();

            var result = this.AttachDeploymentRequestIds(promptInfoOutsList);
            return result;
        }
    }
}
