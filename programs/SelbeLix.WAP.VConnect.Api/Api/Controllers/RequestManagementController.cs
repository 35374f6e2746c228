using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.Common;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Entities;
using Trisul.Workflows.Contracts.Models.Activities;
using Trisul.Workflows.Contracts.Models.Connections;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.Reporting;
using Trisul.Workflows.Contracts.Models.Templates;
using Trisul.Workflows.Contracts.Models.Logs;
using Trisul.Workflows.Contracts.Models.Tracking;
using Trisul.Workflows.Contracts.Models.WorkflowStore;
using Trisul.Workflows.RequestManagementService;
using ApprovalRequest = Trisul.Workflows.Contracts.Models.RequestManagement.ApprovalRequest;
using AssemblyWorkflowDefinition = SelbeLix.WAP.VConnect.DataContracts.RequestManagement.AssemblyWorkflowDefinition;
using ExtendedActivityEvent = Trisul.Workflows.Contracts.Models.Tracking.ExtendedActivityEvent;
using Participant = Trisul.Workflows.Contracts.Models.RequestManagement.Participant;
using RequestDefinition = SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition;
using RequestFormDefinition = SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestFormDefinition;
using SubmittedRequestFormDetails = Trisul.Workflows.Contracts.Models.RequestForm.SubmittedRequestFormDetails;
using User = Trisul.Workflows.Contracts.Models.RequestManagement.User;
using WorkflowDefinitionBase = SelbeLix.WAP.VConnect.DataContracts.RequestManagement.WorkflowDefinitionBase;
using WorkflowInstanceMessage = Trisul.Workflows.Contracts.Models.Logs.WorkflowInstanceMessage;
using WorkflowInstanceOperationInput = SelbeLix.WAP.VConnect.DataContracts.RequestManagement.WorkflowInstanceOperationInput;
using XamlWorkflowDefinition = SelbeLix.WAP.VConnect.DataContracts.RequestManagement.XamlWorkflowDefinition;
using WorkflowDefinition=Trisul.Workflows.RequestManagement.Data.Definitions.WorkflowDefinition;
using WorkflowInstanceEvent = Trisul.Workflows.Contracts.Models.Tracking.WorkflowInstanceEvent;
using ActivityInstanceEvent = Trisul.Workflows.Contracts.Models.Tracking.ActivityInstanceEvent;
using BookmarkResumptionEvent = Trisul.Workflows.Contracts.Models.Tracking.BookmarkResumptionEvent;
using CustomTrackingEvent = Trisul.Workflows.Contracts.Models.Tracking.CustomTrackingEvent;
using ActivityInstanceEventsTable = Trisul.Workflows.WorkflowHost.SqlTracking.ActivityInstanceEventsTable;
using WorkflowInstanceEventsTable = Trisul.Workflows.WorkflowHost.SqlTracking.WorkflowInstanceEventsTable;
using BookmarkResumptionEventsTable = Trisul.Workflows.WorkflowHost.SqlTracking.BookmarkResumptionEventsTable;
using CustomTrackingEventsTable = Trisul.Workflows.WorkflowHost.SqlTracking.CustomTrackingEventsTable;
using ExtendedActivityEventsTable = Trisul.Workflows.WorkflowHost.SqlTracking.ExtendedActivityEventsTable;


namespace SelbeLix.Api.Controllers
{
    /// <summary>
    /// Provides methods for requesting, for approving, and for managing the Request Management Service (RMS).
    /// </summary>
    public class RequestManagementController : AdminTenantCommonController
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor needed to construct an instance of this class.
        /// </summary>
        protected RequestManagementController() : base(true) { }

        #endregion

        #region Public

        /// <summary>
        /// Retrieves a summary of requests submitted by a user and pending approval.
        /// </summary>
        /// <param name="userId">The UserId.</param>
        /// <returns></returns>
        [ActionName("GetUserRequestsSummary")]
        [HttpGet]
        public UserRequestsSummary GetUserRequestsSummary(string userId)
        {
            // Delegates to the shared base implementation, so this action applies no
            // database-setting or RMS-context check of its own.
            return GetUserRequestsSummaryBase(userId);
        }

        /// <summary>
        /// Submits a request form for approval.
        /// </summary>
        /// <param name="submitRequestInput">The input needed to submit the request form.</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<CreateRequestWorkflowResult> SubmitRequest(SubmitRequestInput submitRequestInput)
        {
            // Every request-side action first checks the database setting. The submit, list and
            // workflow-control actions throw on a failed check, while the admin read and write
            // actions below return an empty value or nothing instead.
            if (!RepositoryFactory.ValidateDbSetting())
                throw new Exception(Strings.DbSettingValidationError);

            // The requestor is always the name of the logged-in user taken from the HTTP context.
            // Nothing in the submitted input decides who the request belongs to.
            string loggedInUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // The RMS context can be null when the service has not been initialised. That case is
            // turned into an explicit error here rather than a null dereference on the next line.
            var context = this.GetRmsContext();
            if (context == null)
                throw new Exception(Strings.RmsServiceNotInitialized);

            // Whether the workflow is started at once or the request is only recorded depends on
            // the IsStartWorkFlow flag in the input.
            var result = context.ManagementService.CreateRequestWorkflow(submitRequestInput.RequestDefinitionId, 
                submitRequestInput.Title,
                submitRequestInput.Fields,
                submitRequestInput.Attachments, 
                loggedInUserName,
                submitRequestInput.IsStartWorkFlow);

            // The workflow creation result is returned as produced by the management service, with
            // no mapping.
            return result;
        }

        /// <summary>
        /// Gets requests for which the logged in user is the requestor. The requests are ordered by the RequestFormId. 
        /// </summary>
        /// <param name="requestedUserId">Id of the requested user.</param>
        /// <param name="state">Optional state to filter by.</param>
        /// <param name="startIndex">The index within the set of requests to start from. Index is defined on the ordered set of requests by the RequestFormId.</param>
        /// <param name="take">The number of requests to return.</param>
        /// <param name="isIncludeDetails">Flag indicating whether to include the form fields and attachments as well in the returned requests.</param>
        /// <param name="isSortLatestFirst"> Flag indicating whether to sort the requests latest first. Default is false.</param>
        /// <returns></returns> 
        [HttpGet]
        public async Task<List<SubmittedRequestFormDetails>> GetSubmittedRequestForms(
            string requestedUserId = null,
            RequestFormState? state = null,
            long? startIndex = null,
            int take = 100,
            bool isIncludeDetails = true,
            bool isSortLatestFirst = false)
        {
            // Passes through the validate, user-name and context checks that are common to the
            // request-side actions.
            if (!RepositoryFactory.ValidateDbSetting())
                throw new Exception(Strings.DbSettingValidationError);

            // ReSharper disable once UnusedVariable
            string loggedInUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // A null context is reported as an uninitialised service, the same way as in
            // SubmitRequest.
            var context = this.GetRmsContext();
            if (context == null)
                throw new Exception(Strings.RmsServiceNotInitialized);

            // The filter, paging and sort arguments go to the data service unchanged. When
            // requestedUserId is null, the selection is left to the data service. Each row is then
            // copied into the contract type, and the pending form fields are copied field by
            // field.
            return context.ManagementDataService.GetRequestForms(requestedUserId,
                    state,
                    startIndex,
                    take,
                    isIncludeDetails,
                    isSortLatestFirst)
                .Select(_ => new SubmittedRequestFormDetails()
                {
                    Id = _.Id,
                    Title = _.Title,
                    SubmittedDate = _.SubmittedDate,
                    RequestedUserId = _.RequestedUserId,
                    State = _.State,
                    RequestDefinitionId = _.RequestDefinitionId,
                    RequestWorkflowInstanceId = _.RequestWorkflowInstanceId,
                    MessageRecipientAddresses = _.MessageRecipientAddresses,
                    RequestedByEmail = _.RequestedByEmail,
                    LastModifiedDate = _.LastModifiedDate,
                    PendingFormFields = _.GetPendingFormFields().Select(field => new RequestFormField()
                    {
                        Id = field.Id,
                        Value = field.Value,
                        Editable = field.Editable,
                        Type = field.Type,
                        Name = field.Name,
                        InputValidation = field.InputValidation
                    }).ToList()
                })
                .ToList();
        }

        /// <summary>
        /// Gets requests for which the logged in user is the requestor excluding the requests having the supplied states. 
        /// The requests are ordered by the RequestFormId.
        /// </summary>
        /// <param name="requestedUserId">Id of the requested user.</param>
        /// <param name="startIndex">The index within the set of requests to start from. Index is defined on the ordered set of requests by the RequestFormId.</param>
        /// <param name="take">The number of requests to return.</param>
        /// <param name="isIncludeDetails">Flag indicating whether to include the form fields and attachments as well in the returned requests.</param>
        /// <param name="isSortLatestFirst"> Flag indicating whether to sort the requests latest first. Default is false.</param>
        /// <param name="excludedStatesCsv">csv of states not be returned in requests</param>
        /// <returns></returns> 
        [HttpGet]
        public async Task<List<SubmittedRequestFormDetails>> GetSubmittedRequestFormsExcludingStates(
            string requestedUserId = null,
            long? startIndex = null,
            int take = 100,
            bool isIncludeDetails = true,
            bool isSortLatestFirst = false,
            string excludedStatesCsv = null)
        {
            // This uses the same guard sequence as GetSubmittedRequestForms.
            if (!RepositoryFactory.ValidateDbSetting())
                throw new Exception(Strings.DbSettingValidationError);

            // ReSharper disable once UnusedVariable
            string loggedInUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // A null context is reported as an uninitialised service.
            var context = this.GetRmsContext();
            if (context == null)
                throw new Exception(Strings.RmsServiceNotInitialized);

            // This stays null unless at least one state parses, so that "no exclusions" is passed
            // on as null rather than as an empty array.
            List<RequestFormState> excludedStates = null;

            // A null or empty CSV means that no states are excluded.
            if (!string.IsNullOrEmpty(excludedStatesCsv))
            {
                // Empty entries are dropped, so "A,,B" yields two tokens. Whitespace is not
                // trimmed, so " B" is passed to the parser with its leading space.
                foreach (var excludedState in excludedStatesCsv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Tokens that do not parse are skipped silently rather than rejected. The
                    // parse is case-sensitive. Numeric tokens such as "3" also parse, even when no
                    // enum member has that value. For example, "A,x" where only A is a member
                    // gives an array of one state.
                    if (Enum.TryParse<RequestFormState>(excludedState, out var state))
                    {
                        // The list is created lazily on the first state that parses.
                        if (excludedStates == null)
                            excludedStates = new List<RequestFormState>();
                        excludedStates.Add(state);
                    }
                }
            }

            // excludedStates?.ToArray() passes null when nothing parsed, which keeps the
            // no-exclusion meaning described above.
            return context.ManagementDataService.GetRequestFormsExcludingStates(requestedUserId,
                    startIndex,
                    take,
                    isIncludeDetails,
                    isSortLatestFirst,
                    excludedStates?.ToArray())
                .Select(_ => new SubmittedRequestFormDetails()
                {
                    Id = _.Id,
                    Title = _.Title,
                    SubmittedDate = _.SubmittedDate,
                    RequestedUserId = _.RequestedUserId,
                    State = _.State,
                    RequestDefinitionId = _.RequestDefinitionId,
                    RequestWorkflowInstanceId = _.RequestWorkflowInstanceId,
                    MessageRecipientAddresses = _.MessageRecipientAddresses,
                    RequestedByEmail = _.RequestedByEmail,
                    LastModifiedDate = _.LastModifiedDate,
                    PendingFormFields = _.GetPendingFormFields().Select(field => new RequestFormField()
                    {
                        Id = field.Id,
                        Value = field.Value,
                        Editable = field.Editable,
                        Type = field.Type,
                        Name = field.Name,
                        InputValidation = field.InputValidation
                    }).ToList()
                })
                .ToList();
        }
        

        /// <summary>
        /// Cancels a workflow instance.
        /// </summary>
        /// <param name="input">Input needed to cancel the Workflow Instance.</param>
        [HttpPost]
        public void CancelWorkflowInstance(WorkflowInstanceOperationInput input)
        {
            // The workflow-control actions throw on a failed database check, unlike the admin
            // reads, which return null.
            if (!RepositoryFactory.ValidateDbSetting())
                throw new Exception(Strings.DbSettingValidationError);

            // ReSharper disable once UnusedVariable
            string loggedInUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // A null context is reported as an uninitialised service before any workflow operation
            // is attempted.
            var context = this.GetRmsContext();
            if (context == null)
                throw new Exception(Strings.RmsServiceNotInitialized);

            // Cancel takes only the instance id. Any Reason in the input is ignored here.
            context.ManagementService.CancelWorkflow(input.InstanceId);
        }

        /// <summary>
        /// Aborts a workflow instance.
        /// </summary>
        /// <param name="input">Input needed to abort the Workflow Instance.</param>
        [HttpPost]
        public void AbortWorkflowInstance(WorkflowInstanceOperationInput input)
        {
            // This uses the same guard sequence as CancelWorkflowInstance.
            if (!RepositoryFactory.ValidateDbSetting())
                throw new Exception(Strings.DbSettingValidationError);

            // ReSharper disable once UnusedVariable
            string loggedInUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // A null context is reported as an uninitialised service.
            RequestManagementServiceContext context = this.GetRmsContext();
            if (context == null)
                throw new Exception(Strings.RmsServiceNotInitialized);

            // Abort passes the caller-supplied reason along with the instance id.
            context.ManagementService.AbortWorkflow(input.InstanceId, input.Reason);
        }

        /// <summary>
        /// Terminates a workflow instance.
        /// </summary>
        /// <param name="input">Input needed to terminate the Workflow Instance.</param>
        [HttpPost]
        public void TerminateWorkflowInstance(WorkflowInstanceOperationInput input)
        {
            // This uses the same guard sequence as the other workflow-control actions.
            if (!RepositoryFactory.ValidateDbSetting())
                throw new Exception(Strings.DbSettingValidationError);

            // ReSharper disable once UnusedVariable
            string loggedInUserName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);

            // A null context is reported as an uninitialised service.
            var context = this.GetRmsContext();
            if (context == null)
                throw new Exception(Strings.RmsServiceNotInitialized);

            // Terminate passes the caller-supplied reason along with the instance id.
            context.ManagementService.TerminateWorkflow(input.InstanceId, input.Reason);
        }

        /// <summary>
        /// Gets the count of  not completed workflow instances called from PortalFormManager.
        /// </summary>
        /// <returns></returns>
        [ActionName("GetNotCompletedWorkflowInstancesCount")]
        [HttpGet]
        public int GetNotCompletedWorkflowInstancesCount()
        {
            // An invalid database setting gives a count of 0, not an error. Callers cannot tell
            // this apart from having no instances.
            if (!RepositoryFactory.ValidateDbSetting())
                return 0;

            // There is no null check on the context here, unlike the request-side actions.
            return this.GetRmsContext().GetNotCompletedInstancesCount();
        }

        /// <summary>
        /// Gets all not completed workflow instances.
        /// </summary>
        /// <param name="take">The number of NotCompletedWorkflowInstances to fetch.</param>
        /// <param name="fromSurrogateInstanceId">Fetch instances starting from id.</param>
        /// <returns></returns>
        [ActionName("GetNotCompletedWorkflowInstances")]
        [HttpGet]
        public List<WorkflowInstanceData> GetNotCompletedWorkflowInstances(int take = 100, long? fromSurrogateInstanceId = null)
        {
            // An invalid database setting returns null rather than an empty list.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Paging is keyset-style. fromSurrogateInstanceId marks where the next page starts,
            // and take limits the page size, which defaults to 100.
            return this.GetRmsContext().GetNotCompletedInstances(take, fromSurrogateInstanceId);
        }

        /// <summary>
        /// Gets the count of all workflow instances.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetAllWorkflowInstancesCount")]
        public int GetAllWorkflowInstancesCount()
        {
            // An invalid database setting gives a count of 0.
            if (!RepositoryFactory.ValidateDbSetting())
                return 0;

            // There is no null check on the context.
            return this.GetRmsContext().GetAllInstancesCount();
        }

        /// <summary>
        /// Gets all workflow instances.
        /// </summary>
        /// <param name="take">The number of AllWorkflowInstances to fetch.</param>
        /// <param name="fromSurrogateInstanceId">Fetch instances starting from id.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetAllWorkflowInstances")]
        public List<WorkflowInstanceData> GetAllWorkflowInstances(int take = 100, long? fromSurrogateInstanceId = null)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Paging is by surrogate instance id and take, as in GetNotCompletedWorkflowInstances.
            return this.GetRmsContext().GetAllInstances(take, fromSurrogateInstanceId);
        }

        /// <summary>
        /// Gets the count of the Runnable Workflow Instances.
        /// </summary>
        /// <returns></returns>
        [ActionName("GetRunnableWorkflowInstancesCount")]
        [HttpGet]
        public int GetRunnableWorkflowInstancesCount()
        {
            // An invalid database setting gives a count of 0.
            if (!RepositoryFactory.ValidateDbSetting())
                return 0;

            // There is no null check on the context.
            return this.GetRmsContext().GetRunnableInstancesCount();
        }

        /// <summary>
        /// Gets all runnable workflow instances.
        /// </summary>
        /// <param name="take">The number of RunnableWorkflowInstances to fetch.</param>
        /// <param name="fromSurrogateInstanceId">Fetch instances starting from id.</param>
        /// <returns></returns>
        [ActionName("GetRunnableWorkflowInstances")]
        [HttpGet]
        public List<WorkflowInstanceData> GetRunnableWorkflowInstances(int take = 100, long? fromSurrogateInstanceId = null)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

             // Paging is by surrogate instance id and take.
             return this.GetRmsContext().GetRunnableInstances(take, fromSurrogateInstanceId);
        }

        /// <summary>
        /// Gets the details of the supplied Workflow Instance.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName(nameof(GetWorkflowInstanceData))]
        public WorkflowInstanceData GetWorkflowInstanceData(Guid instanceId)
        {
            // An invalid database setting returns null, which looks the same as an unknown
            // instance.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Whatever the context returns for the instance id is passed through.
            return this.GetRmsContext().GetInstanceData(instanceId);
        }

        /// <summary>
        /// Gets the messages logged by the instance.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName(nameof(GetWorkflowInstanceMessages))]
        public List<WorkflowInstanceMessage> GetWorkflowInstanceMessages(Guid instanceId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            
            // The messages come from the management data service and not from the tracking
            // database.
            var contextInstanceMessages = this.GetRmsContext().ManagementDataService.GetRequestWorkflowInstanceMessages(instanceId);

            // Each message is copied into the contract type, with no filtering or reordering.
            return contextInstanceMessages.Select(_ => new WorkflowInstanceMessage()
            {
                Message = _.Message,
                Duration = _.Duration,
                MessageType = _.MessageType,
                WorkflowActivityName = _.WorkflowActivityName,
                WorkflowSequenceName = _.WorkflowSequenceName,
                ClientRequestId = _.ClientRequestId,
                TimeStampUtc = _.TimeStampUtc,
                WorkflowInstanceMessageStatus = _.WorkflowInstanceMessageStatus
            }).ToList();
        }

        /// <summary>
        /// Gets Activity Instance Events for Workflow Instance.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetActivityInstanceEvents")]
        public List<ActivityInstanceEvent> GetActivityInstanceEvents(Guid instanceId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The tracking context is disposed when the block ends. The final ToList inside the
            // block makes sure every row is read before disposal.
            using (var dbContext = this.GetRmsContext().GetTrackingDbContext())
            {
                // The first ToList runs the filtered query and brings the rows into memory. The
                // projection that follows then runs as plain object mapping, not as part of the
                // database query.
                return dbContext.ActivityInstanceEventsTables.Where(_ => _.WorkflowInstanceId == instanceId).ToList()
                    .Select(_ => new ActivityInstanceEvent()
                    {
                        TimeStampUtc = _.TimeStampUtc,
                        TrackedActivityInstanceState = _.TrackedActivityInstanceState,
                        ActivityDefinitionId = _.ActivityDefinitionId,
                        ActivityType = _.ActivityType,
                        ActivityTypeAssemblyQualifiedName = _.ActivityTypeAssemblyQualifiedName,
                        FaultPropagationActivityTypeAssemblyQualifiedName = _.FaultPropagationActivityTypeAssemblyQualifiedName,
                        ExceptionType = _.ExceptionType,
                        ExceptionMessage = _.ExceptionMessage,
                        Exception = _.Exception,
                        JsonData = _.JsonData,
                        Id = _.Id,
                        WorkflowInstanceId = _.WorkflowInstanceId,
                        PayloadType = _.PayloadType
                    }).ToList();
            }
        }

        /// <summary>
        /// Gets Workflow Instance Events.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName(nameof(GetWorkflowInstanceEvents))]
        public List<WorkflowInstanceEvent> GetWorkflowInstanceEvents(Guid instanceId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The tracking context is disposed when the block ends, after the result list is
            // complete.
            using (var dbContext = this.GetRmsContext().GetTrackingDbContext())
            {
                // The rows filtered by instance id are loaded before being projected in memory.
                return dbContext.WorkflowInstanceEventsTables.Where(_ => _.WorkflowInstanceId == instanceId).ToList()
                    .Select(_ => new WorkflowInstanceEvent()
                    {
                        TimeStampUtc = _.TimeStampUtc,
                        EventType = _.EventType,
                        State = _.State,
                        Reason = _.Reason,
                        TerminationException = _.TerminationException,
                        Id = _.Id,
                        WorkflowInstanceId = _.WorkflowInstanceId
                    }).ToList();
            }
        }

        /// <summary>
        /// Gets the Bookmark Resumption Events for the Workflow Instance.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetBookmarkResumptionEvents")]
        public List<BookmarkResumptionEvent> GetBookmarkResumptionEvents(Guid instanceId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The tracking context is disposed when the block ends, after the result list is
            // complete.
            using (var dbContext = this.GetRmsContext().GetTrackingDbContext())
            {
                // The rows are loaded before projection. BookmarkScopeId is not read from the
                // table and is always returned as Guid.Empty.
                return dbContext.BookmarkResumptionEventsTables.Where(_ => _.WorkflowInstanceId == instanceId).ToList()
                    .Select(_ => new BookmarkResumptionEvent()
                    {
                        TimeStampUtc = _.TimeStampUtc,
                        Bookmark = _.Bookmark,
                        BookmarkScopeId = Guid.Empty,
                        BookmarkType = _.BookmarkType,
                        OwnerActivity = _.OwnerActivity,
                        Id = _.Id,
                        WorkflowInstanceId = _.WorkflowInstanceId
                    }).ToList();
            }
        }

        /// <summary>
        /// Gets the Custom Tracking Events for the Workflow Instance.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetCustomTrackingEvents")]
        public List<CustomTrackingEvent> GetCustomTrackingEvents(Guid instanceId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The tracking context is disposed when the block ends, after the result list is
            // complete.
            using (var dbContext = GetRmsContext().GetTrackingDbContext())
            {
                // The rows filtered by instance id are loaded before being projected in memory.
                return dbContext.CustomTrackingEventsTables.Where(_ => _.WorkflowInstanceId == instanceId).ToList()
                    .Select(_ => new CustomTrackingEvent()
                    {
                        TimeStampUtc = _.TimeStampUtc,
                        Id = _.Id,
                        WorkflowInstanceId = _.WorkflowInstanceId,
                        Name = _.Name,
                        ActivityDefinitionId = _.ActivityDefinitionId,
                        ActivityInstanceId = _.ActivityInstanceId,
                        ActivityType = _.ActivityType,
                        ActivityTypeAssemblyQualifiedName = _.ActivityTypeAssemblyQualifiedName
                    }).ToList();
            }
        }

        /// <summary>
        /// Gets the Extended Activity Events for the Workflow Instance.
        /// </summary>
        /// <param name="instanceId">Id of the WorkflowInstance.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetExtendedActivityEvents")]
        public List<ExtendedActivityEvent> GetExtendedActivityEvents(Guid instanceId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The tracking context is disposed when the block ends, after the result list is
            // complete.
            using (var dbContext = GetRmsContext().GetTrackingDbContext())
            {
                // The rows filtered by instance id are loaded before being projected in memory.
                return dbContext.ExtendedActivityEventsTables.Where(_ => _.WorkflowInstanceId == instanceId).ToList()
                    .Select(_ => new ExtendedActivityEvent()
                    {
                        Id = _.Id,
                        WorkflowInstanceId = _.WorkflowInstanceId,
                        ActivityType = _.ActivityType,
                        ActivityTypeAssemblyQualifiedName = _.ActivityTypeAssemblyQualifiedName,
                        NodeId = _.NodeId,
                        TimeStampUtc = _.TimeStampUtc,
                        Schema = _.Schema,
                        Name = _.Name,
                        Value = _.Value
                    }).ToList();
            }
        }


        /// <summary>
        /// Adds or updates RMS Custom Connection.
        /// </summary>
        /// <param name="c">The RMS Custom Connection instance.</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("AddOrUpdateRMSCustomConnection")]
        public Connection AddOrUpdateRMSCustomConnection(Connection c)
        {
            // An invalid database setting returns null, and nothing is saved.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // The data service receives a copy, so setting Type below does not change the caller's
            // object.
            var connectionDetails = new Connection();

            DataMapper.Map(c, connectionDetails);

            // The type is forced to Custom whatever the client sent.
            connectionDetails.Type = ConnectionType.Custom;

            // An empty Guid means a new connection. Any other id is treated as an update of that
            // connection.
            if (c.Id == Guid.Empty)
            {
                // Only the id is taken from the stored result.
                var newConnectionDetails = context.ManagementDataService.AddConnection(connectionDetails);
                // The new id is written back onto the caller's object, which is what the action
                // returns.
                c.Id = newConnectionDetails.Id;
            }
            else
                context.ManagementDataService.UpdateConnection(connectionDetails);

            // This returns the input object, carrying its new id when one was added. It does not
            // carry the forced Type.
            return c;
        }

        /// <summary>
        /// Adds or Updates the supplied Basic HTTP Connection.
        /// </summary>
        /// <param name="c">The BasicHTTPConnection to add or update.</param>
        /// <returns></returns>
        [ActionName("AddOrUpdateBasicHttpConnection")]
        [HttpPost]
        public Connection AddOrUpdateBasicHttpConnection(BasicHttpConnection c)
        {
            // An invalid database setting returns null, and nothing is saved.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // The data service works on a copy, so the caller's object keeps its own Type.
            var connectionDetails = new BasicHttpConnection();

            DataMapper.Map(c, connectionDetails);

            // The type is forced to Http whatever the client sent.
            connectionDetails.Type = ConnectionType.Http;

            // An empty Guid means add; any other id means update.
            if (c.Id == Guid.Empty)
            {
                var newConnectionDetails = context.ManagementDataService.AddConnection(connectionDetails);
                // The id produced by the add is copied back onto the returned input.
                c.Id = newConnectionDetails.Id;
            }
            else
                context.ManagementDataService.UpdateConnection(connectionDetails);

            // The input is returned with any password it contained, because no masking is done on
            // the save path.
            return c;
        }

        /// <summary>
        /// Adds or Updates the supplied FileShare Connection.
        /// </summary>
        /// <param name="c">The FileShareConnection to add or update.</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("AddOrUpdateFileShareConnection")]
        public Connection AddOrUpdateFileShareConnection(FileShareConnection c)
        {
            // An invalid database setting returns null, and nothing is saved.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // The data service works on a copy, so the caller's object is not changed by the Type
            // assignment.
            var connectionDetails = new FileShareConnection();

            DataMapper.Map(c, connectionDetails);

            // The type is forced to FileShare.
            connectionDetails.Type = ConnectionType.FileShare;

            // An empty Guid means add; any other id means update.
            if (c.Id == Guid.Empty)
            {
                var newConnectionDetails = context.ManagementDataService.AddConnection(connectionDetails);
                // The id produced by the add is copied back onto the returned input.
                c.Id = newConnectionDetails.Id;
            }
            else
                context.ManagementDataService.UpdateConnection(connectionDetails);

            return c;
        }

        /// <summary>
        /// Adds or Updates the supplied SMTP Connection.
        /// </summary>
        /// <param name="c">The SmtpConnection to add or update.</param>
        /// <returns></returns>
        [ActionName("AddOrUpdateSmtpConnection")]
        [HttpPost]
        public Connection AddOrUpdateSmtpConnection(SmtpConnection c)
        {
            // An invalid database setting returns null, and nothing is saved.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // The data service works on a copy, so the caller's object is not changed by the Type
            // assignment.
            var connectionDetails = new SmtpConnection();

            DataMapper.Map(c, connectionDetails);

            // The type is forced to Smtp.
            connectionDetails.Type = ConnectionType.Smtp;

            // An empty Guid means add; any other id means update.
            if (c.Id == Guid.Empty)
            {
                var newConnectionDetails = context.ManagementDataService.AddConnection(connectionDetails);
                // The id produced by the add is copied back onto the returned input.
                c.Id = newConnectionDetails.Id;
            }
            else
            {
                context.ManagementDataService.UpdateConnection(connectionDetails);
            }

            return c;
        }

        /// <summary>
        /// Adds or Updates the supplied IMAP Connection.
        /// </summary>
        /// <param name="c">The ImapConnection to add or update.</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("AddOrUpdateImapConnection")]
        public Connection AddOrUpdateImapConnection(ImapConnection c)
        {
            // An invalid database setting returns null, and nothing is saved.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // The data service works on a copy, so the caller's object is not changed by the Type
            // assignment.
            var connectionDetails = new ImapConnection();

            DataMapper.Map(c, connectionDetails);

            // The type is forced to Imap.
            connectionDetails.Type = ConnectionType.Imap;

            // An empty Guid means add; any other id means update.
            if (c.Id == Guid.Empty)
            {
                var newConnectionDetails = context.ManagementDataService.AddConnection(connectionDetails);
                // The id produced by the add is copied back onto the returned input.
                c.Id = newConnectionDetails.Id;
            }
            else
            {
                context.ManagementDataService.UpdateConnection(connectionDetails);
            }

            return c;
        }

        /// <summary>
        /// Deletes a connection by its Id.
        /// </summary>
        /// <param name="id">Connection Id.</param>
        [HttpPost]
        [ActionName("DeleteRequestManagementConnection")]
        public void DeleteRequestManagementConnection([FromBody] Guid id)
        {
            // An invalid database setting makes the delete do nothing, and no error reaches the
            // caller.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.DeleteConnection(id);
        }

        /// <summary>
        /// Gets the list of BasicHttpConnections.
        /// </summary>
        /// <returns></returns>
        [ActionName("GetBasicHttpConnections")]
        [HttpGet]
        public List<BasicHttpConnection> GetBasicHttpConnections()
        {
            // An invalid database setting returns an empty list rather than null, unlike most of
            // the reads.
            if (!RepositoryFactory.ValidateDbSetting())
                return new List<BasicHttpConnection>();

            var context = this.GetRmsContext();

            List<BasicHttpConnection> result = new List<BasicHttpConnection>();

            // Only Http-typed connections are listed. The list is loaded before the loop so the
            // query has finished before any mapping.
            foreach (var connection in context.ManagementDataService.GetConnections(ConnectionType.Http).ToList())
            {
                var connectionDetails = connection.GetConnection<BasicHttpConnection>();

                // The stored connection is copied into a new object, so blanking the password
                // below affects only the response.
                var connectionDetailsToReturn = new BasicHttpConnection();

                DataMapper.Map(connectionDetails, connectionDetailsToReturn);

                // The password is never returned to the client.
                connectionDetailsToReturn.Password = null;

                result.Add(connectionDetailsToReturn);
            }

            return result;
        }

        /// <summary>
        /// Gets the list of SmtpConnections.
        /// </summary>
        /// <returns></returns>
        [ActionName("GetSmtpConnections")]
        [HttpGet]
        public List<SmtpConnection> GetSmtpConnections()
        {
            // An invalid database setting returns an empty list.
            if (!RepositoryFactory.ValidateDbSetting())
                return new List<SmtpConnection>();

            var context = this.GetRmsContext();

            List<SmtpConnection> result = new List<SmtpConnection>();

            // Only Smtp-typed connections are listed.
            foreach (var connection in context.ManagementDataService.GetConnections(ConnectionType.Smtp).ToList())
            {
                var connectionDetails = connection.GetConnection<SmtpConnection>();

                // The copy keeps the credential clearing below to the response only.
                var connectionDetailsToReturn = new SmtpConnection();

                DataMapper.Map(connectionDetails, connectionDetailsToReturn);

                // The SMTP password is never returned.
                connectionDetailsToReturn.SmtpUserPassword = null;

                result.Add(connectionDetailsToReturn);
            }

            return result;
        }

        /// <summary>
        /// Gets a SmtpConnection by id.
        /// </summary>
        /// <param name="id">The connection Id. </param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetSmtpConnection")]
        public SmtpConnection GetSmtpConnection(Guid id)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The connection is converted to SmtpConnection whatever type it was stored as.
            var user = this.GetRmsContext().ManagementDataService.GetConnection(id).GetConnection<SmtpConnection>();

            // The result is a copy, so clearing the password does not touch the stored object.
            var result = new SmtpConnection();

            DataMapper.Map(user, result);

            // The SMTP password is never returned.
            result.SmtpUserPassword = null;

            return result;
        }

        /// <summary>
        /// Gets the list of ImapConnections.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetImapConnections")]
        public List<ImapConnection> GetImapConnections()
        {
            // An invalid database setting returns an empty list.
            if (!RepositoryFactory.ValidateDbSetting())
                return new List<ImapConnection>();

            var context = this.GetRmsContext();

            List<ImapConnection> result = new List<ImapConnection>();

            // Only Imap-typed connections are listed.
            foreach (var connection in context.ManagementDataService.GetConnections(ConnectionType.Imap).ToList())
            {
                var connectionDetails = connection.GetConnection<ImapConnection>();

                // The copy keeps the credential clearing below to the response only.
                var connectionDetailsToReturn = new ImapConnection();

                DataMapper.Map(connectionDetails, connectionDetailsToReturn);

                // The IMAP password is never returned.
                connectionDetailsToReturn.Password = null;

                result.Add(connectionDetailsToReturn);
            }

            return result;
        }

        /// <summary>
        /// Gets an ImapConnection by id.
        /// </summary>
        /// <param name="id">The connection Id. </param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetImapConnection")]
        public ImapConnection GetImapConnection(Guid id)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The connection is converted to ImapConnection whatever type it was stored as.
            var user = this.GetRmsContext().ManagementDataService.GetConnection(id).GetConnection<ImapConnection>();

            // The result is a copy, so clearing the password does not touch the stored object.
            var result = new ImapConnection();

            DataMapper.Map(user, result);

            // The IMAP password is never returned.
            result.Password = null;

            return result;
        }

        /// <summary>
        /// Gets notification templates.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetNotificationTemplates")]
        public List<string> GetNotificationTemplates()
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Only the template names are returned here. The content comes from
            // GetNotificationTemplate.
            return this.GetRmsContext().ManagementDataService.GetNotificationTemplateNames();
        }

        /// <summary>
        /// Gets an notification templates by name.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetNotificationTemplate")]
        public NotificationTemplateInfo GetNotificationTemplate(string name)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            return new NotificationTemplateInfo(this.GetRmsContext().ManagementDataService.GetNotificationTemplate(name));
        }

        /// <summary>
        /// Delete notification templates.
        /// </summary>
        /// <param name="name"> Template name.</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("DeleteNotificationTemplate")]
        public void DeleteNotificationTemplate([FromBody] string name)
        {
            // An invalid database setting makes the delete do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.DeleteNotificationTemplates(name);
        }

        /// <summary>
        /// Add or update notification template.
        /// </summary>
        /// <param name="template"> Template details.</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("AddOrUpdateNotificationTemplate")]
        public void AddOrUpdateNotificationTemplate(NotificationTemplateInfo template)
        {
            // An invalid database setting makes the call do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            var context = this.GetRmsContext();

            // Templates are keyed by name, and an existing name decides between update and add.
            var existingTemplate = context.ManagementDataService.GetNotificationTemplate(template.Name);

            // This check and the write that follows are two separate calls, so two concurrent
            // requests for the same new name can both take the add path.
            if (existingTemplate == null)
                context.ManagementDataService.AddNotificationTemplates(template.Name, template.Content, template.ContentType);
            else
                context.ManagementDataService.UpdateNotificationTemplates(template.Name, template.Content, template.ContentType);
        }

        /// <summary>
        /// Gets all users having UserIds.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetUsers")]
        public List<User> GetUsers()
        {
            // This action has no database-setting check, unlike its neighbours. The context is
            // disposed when the block ends.
            using (var dbContext = this.GetRmsContext().DbContextFactory.Create())
            {
                // All users are loaded into memory and then projected. No paging is applied.
                return dbContext.Users.ToList().Select(_ => new User()
                {
                    UserId = _.UserId, DisplayName = _.DisplayName, EmailAddress = _.EmailAddress, Source = _.Source, Id = _.Id, ApiVersion = _.ApiVersion
                }).ToList();
            }
        }

        /// <summary>
        /// Add User.
        /// </summary>
        /// <returns></returns>
        [ActionName("AddUser")]
        [HttpPost]
        public User AddUser(User user)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // Duplicate detection is an exact, case-sensitive match against the full list of user
            // ids.
            if (UserIdExist(user.UserId))
            {
                // The duplicate id is formatted into the message and then wrapped in the generic
                // invalid-operation text.
                string message = string.Format(Strings.UserIdAlreadyExists, user.UserId);
                throw new SelbeLixOpError(string.Format(Strings.InvalidOperation, message));
            }

            // The stored user is wrapped in the contract type.
            return new User(context.ManagementDataService.AddUser(user));
        }

        /// <summary>
        /// This is true only when GetUserIds contains the id exactly. Because GetUserIds returns an
        /// empty list on an invalid database setting, the result is then always false.
        /// </summary>
        private bool UserIdExist(string userId)
        {
            // List.Contains uses ordinal string equality, and a null id matches only a null entry.
            if (GetUserIds().Contains(userId))
            {
                return true;
            }
            return false;
        }
	
        /// <summary>
        /// Updates the supplied UserIdData.
        /// </summary>
        /// <param name="user">UserIdData to be updated</param>
        /// <returns>UserIdData</returns>
        [HttpPost]
        [ActionName("UpdateUser")]
        public User UpdateUser(User user)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            // This is an upsert, so an unknown user id is added rather than rejected. Unlike
            // AddUser, no duplicate check applies.
            return new User(context.ManagementDataService.AddOrUpdateUser(user));
        }

        /// <summary>
        /// Deletes the UserIdData object with the specified Userid.
        /// </summary>
        /// <param name="userId">The UserId.</param>
        [ActionName("DeleteUser")]
        [HttpPost]
        public void DeleteUser([FromBody] string userId)
        {
            // An invalid database setting makes the delete do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.DeleteUser(userId);
        }

        /// <summary>
        /// Gets collection of UserIds of type UserIdData stored in the underlying data store.
        /// </summary>
        /// <returns></returns>
        [ActionName("Users")]
        [HttpGet]
        public List<string> GetUserIds()
        {
            // An invalid database setting returns an empty list. Callers such as UserIdExist rely
            // on it never being null.
            if (!RepositoryFactory.ValidateDbSetting())
                return new List<string>();
     
            // The ids are materialised so the caller gets a list it can search.
            return this.GetRmsContext().ManagementDataService.GetUserIds().ToList();
        }

        /// <summary>
        /// Gets anUserIdData object containing details of the UserId.
        /// </summary>
        /// <param name="userId">The UserId.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("User")]
        public User GetUser(string userId)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting()) 
                return null;

            // An unknown user comes back as null and is passed through as null.
            var user = this.GetRmsContext().ManagementDataService.GetUser(userId);

            if (user != null)
                return new User(user);
            return null;
        }

        /// <summary>
        /// Gets all approval requests. Approval requests are the pending UserPromptRequests.
        /// </summary>
        /// <param name="isIncludeCompleted">Flag indicating whether to include completed approval requests.</param>
        /// <param name="startIndex">Index into the full collection of approval requests to start from.</param>
        /// <param name="take">The number of approval requests to take.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetRmsApprovalRequests")]
        public List<ApprovalRequest> GetRmsApprovalRequests(bool isIncludeCompleted = false, long? startIndex = null, int take = 100)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Paging is by startIndex and take, and completed requests are included only on
            // request.
            var data = this.GetRmsContext().ManagementDataService.GetApprovalRequests(isIncludeCompleted, startIndex, take);
            // An empty result gives a new empty list. Otherwise each row is wrapped in the
            // contract ApprovalRequest.
            return data.Count == 0 ? new List<ApprovalRequest>() : data.Select(_ => new ApprovalRequest(_)).ToList();
        }

        /// <summary>
        /// Gets all pending user prompt requests.
        /// </summary>
        /// <param name="userId">The UserId whose requests to fetch. All requests are fetched when null.</param>
        /// <param name="fromDateTime">The date filter.</param>
        /// <param name="startIndex">The index into the full query result to start from.</param>
        /// <param name="top">The maximum number of records to take.</param>
        /// <returns></returns>
        [ActionName("GetRmsPendingUserPromptRequests")]
        [HttpGet]
        public List<UserPromptRequest> GetRmsPendingUserPromptRequests(string userId = null, DateTime? fromDateTime = null, 
            long? startIndex = null, int? top = null)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // "Pending" here means every state except Completed, so any other state is included as
            // well.
            return this.GetRmsContext().ManagementDataService.GetUserPromptRequestsExcludingStates(userId, fromDateTime, startIndex,
                top, PromptState.Completed).ToList();
        }

        /// <summary>
        /// Gets all completed user prompt requests.
        /// </summary>
        /// <param name="userId">The UserId whose requests to fetch. All requests are fetched when null.</param>
        /// <param name="fromDateTime">The date filter.</param>
        /// <param name="startIndex">The index into the full query result to start from.</param>
        /// <param name="top">The maximum number of records to take.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetRmsCompletedUserPromptRequests")]
        public List<UserPromptRequest> GetRmsCompletedUserPromptRequests(string userId = null, DateTime? fromDateTime = null, 
            long? startIndex = null, int? top = null)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // "Completed" here means every state except Pending, so any other state is included as
            // well.
            return this.GetRmsContext().ManagementDataService.GetUserPromptRequestsExcludingStates(userId, fromDateTime, startIndex,
                top, PromptState.Pending).ToList();
        }

        /// <summary>
        /// Gets a list of approval tiers.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetApprovalTiers")]
        public List<string> GetApprovalTiers()
        {
            // An invalid database setting returns null, and callers of this method must allow for
            // that.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Only the tier names are returned.
            return this.GetRmsContext().ManagementDataService.GetApprovalTiers().Select(_ => _.Name).ToList();
        }
        
        /// <summary>
        /// Adds an approval tier.
        /// </summary>
        /// <param name="tierName">The taire name.</param>
        [HttpPost]
        [ActionName("AddApprovalTier")]
        public void AddApprovalTier([FromBody] string tierName)
        {
            // An invalid database setting makes the call do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            var context = this.GetRmsContext();

            // Duplicate tier names are rejected with an exact, case-sensitive name match.
            if (ApprovalTierExist(tierName))
            {
                // The duplicate tier name is formatted into the message and wrapped in the generic
                // invalid-operation text.
                string message = string.Format(Strings.ApprovalTierAlreadyExists, tierName);
                throw new SelbeLixOpError(string.Format(Strings.InvalidOperation, message));
            }

            context.ManagementDataService.AddApprovalTier(tierName);
        }

        /// <summary>
        /// The existence check depends on GetApprovalTiers, which returns null on an invalid
        /// database setting. The add path reaches it only after its own check has passed.
        /// </summary>
        private bool ApprovalTierExist(string tierName)
        {
            // Exact, case-sensitive match on tier name.
            if (GetApprovalTiers().Contains(tierName))
            {
                return true;
            }
            return false;
        }
		
        /// <summary>
        /// Updates the tier name.
        /// </summary>
        /// <param name="tierName">The existing tier name.</param>
        /// <param name="newTierName">The tier name to be changed.</param>
        [HttpPost]
        [ActionName("UpdateApprovalTier")]
        public void UpdateApprovalTier([FromUri] string tierName, [FromBody] string newTierName)
        {
            // An invalid database setting makes the rename do nothing. No duplicate check is done
            // on newTierName here.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.UpdateApprovalTier(tierName, newTierName);
        }

        /// <summary>
        /// Delete an approval tier.
        /// </summary>
        /// <param name="tierName">The approval tier name.</param>
        [ActionName("DeleteApprovalTier")]
        [HttpPost]
        public void DeleteApprovalTier([FromBody] string tierName)
        {
            // An invalid database setting makes the delete do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;
            // A null participant list compares as not greater than zero. A tier with no matrix
            // therefore goes on to deletion, and only a non-empty list blocks it.
            if (this.GetApprovalTierParticipants(tierName)?.Count > 0)
            {
                // A tier that still has participants cannot be deleted, so they must be removed
                // first.
                throw new InvalidOperationException(Strings.CannotDeleteApprovalTierWhenParticipantsExist);
            }                
            
            // This is reached only when no participants were found.
            this.GetRmsContext().ManagementDataService.DeleteApprovalTier(tierName);
        }

        /// <summary>
        /// Adds an Approval Participant.
        /// </summary>
        /// <param name="tierName">The tier name to which the Approval Participant is added.</param>
        /// <param name="input">The Approval Participant.</param>
        [ActionName("AddApprovalParticipant")]
        [HttpPost]
        public void AddApprovalParticipant([FromUri] string tierName, [FromBody] Participant input)
        {
            // An invalid database setting makes the call do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

           // The returned context is not used.
           this.GetRmsContext();

            // Adding requires the user id to be registered already. Calling
            // UpdateApprovalParticipant directly does not enforce this.
            if (!UserIdExist(input.UserId))
            {
                // The unknown id is formatted into the message and wrapped in the generic
                // invalid-operation text.
                string message = string.Format(Strings.UserNotFound, input.UserId);
                throw new SelbeLixOpError(string.Format(Strings.InvalidOperation, message));
            }

            // AddApprovalParticipant is currently just implemented to forward onto UpdateApprovalParticipant.
            UpdateApprovalParticipant(tierName, input);
        }

        /// <summary>
        /// Updates an Approval Participant's roles.
        /// </summary>
        /// <param name="tierName">The tier name.</param>
        /// <param name="input">The Approval Participant.</param>

        [HttpPost]
        [ActionName("UpdateApprovalParticipant")]
        public void UpdateApprovalParticipant([FromUri] string tierName, [FromBody] Participant input)
        {
            // An invalid database setting makes the call do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            var context = this.GetRmsContext();

            // Only the role, the type and the user id are passed on from the input.
            var role = input.ParticipantRole;
            var type = input.Type;

            // This is an upsert keyed by tier name and user id.
            context.ManagementDataService.AddOrUpdateApprovalParticipant(tierName, input.UserId, role, type);
        }

        /// <summary>
        /// Deletes an approval participant based on the supplied participant Id.
        /// </summary>
        /// <param name="id">The ApprovalTierParticipantId.</param>
        [ActionName("DeleteApprovalParticipant")]
        [HttpPost]
        public void DeleteApprovalParticipant([FromBody] long id)
        {
            // An invalid database setting makes the call do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            // Removal is by participant record id rather than by user.
            this.GetRmsContext().ManagementDataService.RemoveApprovalParticipant(id);
        }

        /// <summary>
        /// Deletes an approval participant based on tier name and user id.
        /// </summary>
        /// <param name="tierName">The approval tier name.</param>
        /// <param name="input">The Approval Participant.</param>
        [HttpPost]
        [ActionName("DeleteApprovalParticipantWithName")]
        public void DeleteApprovalParticipantWithName([FromUri] string tierName, [FromBody] Participant input)
        {
            // An invalid database setting makes the call do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            // Removal is by the tier name and user id pair. Only UserId is read from the body.
            this.GetRmsContext().ManagementDataService.RemoveApprovalParticipant(tierName, input.UserId);
        }

        /// <summary>
        /// Gets all the participants that belong to an approval tier.
        /// </summary>
        /// <param name="tierName">The tier.</param>
        /// <returns></returns>
        [ActionName("GetApprovalTierParticipants")]
        [HttpGet]
        public List<Participant> GetApprovalTierParticipants(string tierName)
        {
            // This returns null when the database setting is invalid or when the tier has no
            // matrix. Callers have to handle both cases.
            return RepositoryFactory.ValidateDbSetting() ? this.GetRmsContext().ManagementDataService.GetApprovalMatrix(tierName)?.Participants : null;
        }

        /// <summary>
        /// Gets all workflow definitions.
        /// </summary>
        /// <returns></returns>
        [ActionName("GetWorkflowDefinitions")]
        [HttpGet]
        public List<WorkflowDefinitionBase> GetWorkflowDefinitions()
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The explicit conversion turns each stored definition into the base contract type.
            return this.GetRmsContext().ManagementDataService.GetWorkflowDefinitions().Select(_ => (WorkflowDefinitionBase) _).ToList();
        }

        /// <summary>
        /// Gets an AssemblyWorkflowDefinition by id.
        /// </summary>
        /// <param name="id">The workflow definition id.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetAssemblyWorkflowDefinition")]
        public AssemblyWorkflowDefinition GetAssemblyWorkflowDefinition(long id)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The definition is dereferenced without a null check.
            var definition = this.GetRmsContext().ManagementDataService.GetWorkflowDefinition(id);

            // ActivityTypeAssemblyQualifiedName is null when the definition has no package.
            return new AssemblyWorkflowDefinition()
            {
                Id = definition.Id,
                Name = definition.Name,
                Version = definition.Version,
                ActivityTypeAssemblyQualifiedName = definition.GetWorkflowPackage()?.ActivityTypeAssemblyQualifiedName
            };
        }

        /// <summary>
        /// Gets a XamlWorkflowDefinition by id.
        /// </summary>
        /// <param name="id">The workflow definition id.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetXamlWorkflowDefinition")]
        public XamlWorkflowDefinition GetXamlWorkflowDefinition(long id)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var definition = this.GetRmsContext().ManagementDataService.GetWorkflowDefinition(id);

            // The package is dereferenced without a null check.
            var pack = definition.GetWorkflowPackage();

            // The XAML fields are null when the package holds no XAML part.
            return new XamlWorkflowDefinition()
            {
                Id = definition.Id,
                Name = definition.Name,
                Version = definition.Version,
                LocalAssemblyPath = pack.Xaml?.LocalAssemblyPath,
                Xaml = pack.Xaml?.Xaml
            };
        }

        /// <summary>
        /// Adds a AssemblyWorkflowDefinition.
        /// </summary>
        /// <param name="input">The AssemblyWorkflowDefinition to add.</param>
        /// <returns></returns>
        [ActionName("AddAssemblyWorkflowDefinition")]
        [HttpPost]
        public AssemblyWorkflowDefinition AddAssemblyWorkflowDefinition(AssemblyWorkflowDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Whether this adds or updates is decided by the id in the helper. An input with a
            // positive id updates instead of adding.
            return AddOrUpdateWorkflowDefinition(input);
        }

        /// <summary>
        /// Updates an assembly workflow definition.
        /// </summary>
        /// <param name="input">The AssemblyWorkflowDefinition to update.</param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("UpdateAssemblyWorkflowDefinition")]
        public AssemblyWorkflowDefinition UpdateAssemblyWorkflowDefinition(AssemblyWorkflowDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // An update with an id of 0 or less adds a new definition.
            return AddOrUpdateWorkflowDefinition(input);
        }

        /// <summary>
        /// Adds a XamlWorkflowDefinition.
        /// </summary>
        /// <param name="input">The XamlWorkflowDefinition to add.</param>
        /// <returns></returns>
        [ActionName("AddXamlWorkflowDefinition")]
        [HttpPost]
        public XamlWorkflowDefinition AddXamlWorkflowDefinition(XamlWorkflowDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Whether this adds or updates is decided by the id in the helper.
            return AddOrUpdateWorkflowDefinition(input);
        }

        /// <summary>
        /// Updates a XamlWorkflowDefinition.
        /// </summary>
        /// <param name="input">The XamlWorkflowDefinition to update.</param>
        /// <returns></returns>
        [ActionName("UpdateXamlWorkflowDefinition")]
        [HttpPost]
        public XamlWorkflowDefinition UpdateXamlWorkflowDefinition(XamlWorkflowDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // An update with an id of 0 or less adds a new definition.
            return AddOrUpdateWorkflowDefinition(input);
        }

        /// <summary>
        /// Deletes a WorkflowDefinition.
        /// </summary>
        /// <param name="id">The WorkflowDefinition id.</param>
        [HttpPost]
        [ActionName("DeleteWorkflowDefinition")]
        public void DeleteWorkflowDefinition([FromBody] long id)
        {
            // An invalid database setting makes the delete do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.DeleteWorkflowDefinition(id);
        }

        /// <summary>
        /// Gets all request form definitions.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetRequestFormDefinitions")]
        public List<RequestFormDefinition> GetRequestFormDefinitions()
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Only the name and id of each template are returned.
            return this.GetRmsContext().ManagementDataService.GetRequestFormTemplates().Select(_ => new RequestFormDefinition()
            {
                Name = _.Name,
                Id = _.Id
            }).ToList();
        }

        /// <summary>
        /// Gets a request form definition by id.
        /// </summary>
        /// <param name="id">The request form definition id.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetRequestFormDefinition")]
        public RequestFormDefinition GetRequestFormDefinition(long id)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The template is dereferenced without a null check.
            var d = this.GetRmsContext().ManagementDataService.GetRequestFormTemplate(id);

            return new RequestFormDefinition()
            {
                Name = d.Name,
                Id = d.Id
            };
        }

        /// <summary>
        /// Adds a request form definition.
        /// </summary>
        /// <param name="input">The RequestFormDefinition.</param>
        /// <returns></returns>
        [ActionName("AddRequestFormDefinition")]
        [HttpPost]
        public RequestFormDefinition AddRequestFormDefinition(RequestFormDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Only the name is used to create the template, and the id is assigned by the store.
            var result = this.GetRmsContext().ManagementDataService.AddRequestFormTemplate(input.Name);

            return new RequestFormDefinition()
            {
                Name = result.Name,
                Id = result.Id
            };
        }

        /// <summary>
        /// Updates a request form definition.
        /// </summary>
        /// <param name="input">The RequestFormDefinition.</param>
        /// <returns></returns>
        [ActionName("UpdateRequestFormDefinition")]
        [HttpPost]
        public RequestFormDefinition UpdateRequestFormDefinition(RequestFormDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Only the name can be changed, and the template is addressed by its id.
            var result = this.GetRmsContext().ManagementDataService.UpdateRequestFormTemplate(input.Id, input.Name);

            return new RequestFormDefinition()
            {
                Name = result.Name,
                Id = result.Id
            };
        }

        /// <summary>
        /// Deletes a request form definition.
        /// </summary>
        /// <param name="id">The request form definition id.</param>
        [ActionName("DeleteRequestFormDefinition")]
        [HttpPost]
        public void DeleteRequestFormDefinition([FromBody] long id)
        {
            // An invalid database setting makes the delete do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.DeleteRequestFormTemplate(id);
        }

        /// <summary>
        /// Gets all RequestDefinitions.
        /// </summary>
        /// <returns></returns>
        [ActionName("GetRequestDefinitions")]
        [HttpGet]
        public List<SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition> GetRequestDefinitions()
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var context = this.GetRmsContext();

            List<SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition> result = new List<SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition>();

            // Each stored definition is copied field by field into a new contract object.
            foreach (var requestDefinition in context.ManagementDataService.GetRequestDefinitions())
            {
                var d = new SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition();
                DataMapper.Map(requestDefinition, d);

                result.Add(d);
            }
            return result;
        }

        /// <summary>
        /// Gets an RequestDefinition by id.
        /// </summary>
        /// <param name="id">The RequestDefinition id.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetRequestDefinition")]
        public SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition GetRequestDefinition(long id)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // The fetched definition is passed to the mapper whether or not it is null.
            var bre = this.GetRmsContext().ManagementDataService.GetRequestDefinition(id);

            var br = new SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition();
            DataMapper.Map(bre, br);
            return br;
        }

        /// <summary>
        /// Adds an RequestDefinition.
        /// </summary>
        /// <param name="input">The RequestDefinition to add.</param>
        /// <returns></returns>
        [ActionName("AddRequestDefinition")]
        [HttpPost]
        public SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition AddRequestDefinition(SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Any id in the input is ignored, and the store assigns it.
            var requestDefinition = this.GetRmsContext().ManagementDataService.AddRequestDefinition(
                input.Name, input.Description, input.RequestFormTemplateId, input.WorkflowDefinitionId);

            return new SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition
            {
                Id = requestDefinition.Id,
                Name = requestDefinition.Name,
                RequestFormTemplateId = requestDefinition.RequestFormTemplateId,
                Description = requestDefinition.Description,
                WorkflowDefinitionId = requestDefinition.WorkflowDefinitionId
            };
        }

        /// <summary>
        /// Updates a RequestDefinition.
        /// </summary>
        /// <param name="input">The RequestDefinition to update.</param>
        /// <returns></returns>
        [ActionName("UpdateRequestDefinition")]
        [HttpPost]
        public SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition UpdateRequestDefinition(SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition input)
        {
            // An invalid database setting returns null.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // Every editable field is overwritten from the input.
            var requestDefinition = this.GetRmsContext().ManagementDataService.UpdateRequestDefinition(input.Id, input.Name, input.Description,
                                        input.RequestFormTemplateId, input.WorkflowDefinitionId);

            return new SelbeLix.WAP.VConnect.DataContracts.RequestManagement.RequestDefinition
            {
                Id = requestDefinition.Id,
                Name = requestDefinition.Name,
                RequestFormTemplateId = requestDefinition.RequestFormTemplateId,
                Description = requestDefinition.Description,
                WorkflowDefinitionId = requestDefinition.WorkflowDefinitionId
            };
        }

        /// <summary>
        /// Deletes RequestDefinition.
        /// </summary>
        /// <param name="id">The RequestDefinition id.</param>
        [HttpPost]
        [ActionName("DeleteRequestDefinition")]
        public void DeleteRequestDefinition([FromBody] long id)
        {
            // An invalid database setting makes the delete do nothing.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            this.GetRmsContext().ManagementDataService.DeleteRequestDefinition(id);
        }

        #endregion
        
        #region Private

        /// <summary>
        /// This is shared by the add and update actions for assembly definitions. The choice
        /// between them rests only on the id.
        /// </summary>
        private AssemblyWorkflowDefinition AddOrUpdateWorkflowDefinition(AssemblyWorkflowDefinition input)
        {
            var context = this.GetRmsContext();

            WorkflowDefinition bookmarkResumptionDefinition;

            // Any id of 0 or less, including a negative one, means a new definition.
            if (input.Id <= 0)
            {
                // Assembly definitions always get the Default package type.
                bookmarkResumptionDefinition = context.ManagementDataService.AddWorkflowDefinition(
                    input.Name,
                    input.Version, new WorkflowPackage()
                    {
                        ActivityTypeAssemblyQualifiedName = input.ActivityTypeAssemblyQualifiedName,
                        PackageType = WorkflowDefinitionPackageType.Default
                    });
            }
            else
            {
                // On update the package is replaced entirely, with the Default type.
                bookmarkResumptionDefinition = context.ManagementDataService.UpdateWorkflowDefinition(
                    input.Id,
                    input.Name,
                    input.Version, new WorkflowPackage()
                    {
                        ActivityTypeAssemblyQualifiedName = input.ActivityTypeAssemblyQualifiedName,
                        PackageType = WorkflowDefinitionPackageType.Default
                    });
            }

            // The result is built from what the store returned, not from the input.
            return new AssemblyWorkflowDefinition()
            {
                Id = bookmarkResumptionDefinition.Id,
                Name = bookmarkResumptionDefinition.Name,
                ActivityTypeAssemblyQualifiedName = bookmarkResumptionDefinition.GetWorkflowPackage().ActivityTypeAssemblyQualifiedName,
                Version = bookmarkResumptionDefinition.Version
            };
        }

        /// <summary>
        /// This is shared by the add and update actions for XAML definitions. The choice between
        /// them rests only on the id.
        /// </summary>
        private XamlWorkflowDefinition AddOrUpdateWorkflowDefinition(XamlWorkflowDefinition input)
        {
            var context = this.GetRmsContext();

            WorkflowDefinition bookmarkResumptionDefinition;

            // Any id of 0 or less means a new definition.
            if (input.Id <= 0)
            {
                // XAML definitions always get the Xaml package type, which holds the XAML text and
                // the local assembly path.
                bookmarkResumptionDefinition = context.ManagementDataService.AddWorkflowDefinition(input.Name,
                    input.Version, new WorkflowPackage()
                    {
                        Xaml = new XamlDefinition()
                        {
                            Xaml = input.Xaml,
                            LocalAssemblyPath = input.LocalAssemblyPath
                        },
                        PackageType = WorkflowDefinitionPackageType.Xaml
                    });
            }
            else
            {
                // On update the package is replaced entirely, with the Xaml type.
                bookmarkResumptionDefinition = context.ManagementDataService.UpdateWorkflowDefinition(
                    input.Id,
                    input.Name,
                    input.Version, new WorkflowPackage()
                    {
                        Xaml = new XamlDefinition()
                        {
                            Xaml = input.Xaml,
                            LocalAssemblyPath = input.LocalAssemblyPath
                        },
                        PackageType = WorkflowDefinitionPackageType.Xaml
                    });
            }

            // The stored package is expected to carry a XAML part, since one was just written.
            var xamlPackage = bookmarkResumptionDefinition.GetWorkflowPackage().Xaml;

            // The result is built from what the store returned.
            return new XamlWorkflowDefinition()
            {
                Id = bookmarkResumptionDefinition.Id,
                Name = bookmarkResumptionDefinition.Name,
                Xaml = xamlPackage.Xaml,
                LocalAssemblyPath = xamlPackage.LocalAssemblyPath,
                Version = bookmarkResumptionDefinition.Version
            };
        }
        #endregion
    }

}
