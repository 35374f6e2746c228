// Stands in for the Trisul (Lanvitor) request-management service (Trisul.Workflows.RequestManagementService):
// keeps submitted requests, their approval tiers, participants, prompts, users and connections in memory,
// one store per request-management database. It runs no Workflow runtime: a submitted request stays
// Submitted until a participant answers its prompt or it is cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Trisul.Workflows.Contracts.Models.Connections;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Providers;
using Trisul.Workflows.Contracts.Models.Reporting;
using Trisul.Workflows.Contracts.Models.WorkflowStore;
using Trisul.Workflows.RequestManagement.Data.Approval;
using Trisul.Workflows.RequestManagement.Data.Definitions;
using Trisul.Workflows.RequestManagement.Data.Submission;

namespace Trisul.Workflows.RequestManagementService
{
    internal class RmsStore
    {
        static readonly Dictionary<string, RmsStore> stores = new Dictionary<string, RmsStore>();
        public static RmsStore For(string connectionString)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(connectionString, out var s)) stores[connectionString] = s = new RmsStore();
                return s;
            }
        }

        public readonly List<RequestForm> Forms = new List<RequestForm>();
        public readonly List<ApprovalTier> Tiers = new List<ApprovalTier>();
        public readonly List<PromptRequestData> Prompts = new List<PromptRequestData>();
        public readonly List<User> Users = new List<User>();
        public readonly List<Connection> Connections = new List<Connection>();
        public readonly Dictionary<long, byte[]> AttachmentContents = new Dictionary<long, byte[]>();
        public readonly List<RequestDefinition> RequestDefinitions = new List<RequestDefinition>();
        public readonly List<RequestFormTemplate> FormTemplates = new List<RequestFormTemplate>();
        public readonly List<WorkflowDefinition> WorkflowDefinitions = new List<WorkflowDefinition>();
        public readonly List<NotificationTemplate> NotificationTemplates = new List<NotificationTemplate>();
        long nextId;
        public long NextId() => ++nextId;
    }

    public class RequestManagementServiceContext : IConnectionsProvider, IRoutingService
    {
        readonly List<IExtensionProvider> extensions = new List<IExtensionProvider>();

        RequestManagementServiceContext(RmsStore store, ILogProvider logProvider)
        {
            LogProvider = logProvider;
            ManagementDataService = new ManagementDataService(store);
            ManagementService = new ManagementService(store);
        }

        /// <summary>A context on the given workflow-store, tracking and request-management databases.</summary>
        public static RequestManagementServiceContext CreateDefaultContext(string workflowStoreConnectionString, string workflowTrackingConnectionString,
            string requestManagementConnectionString, object workflowHostSettings, object notificationSettings, ILogProvider logProvider)
        {
            if (string.IsNullOrEmpty(requestManagementConnectionString)) throw new ArgumentException("The request management connection string is required.");
            return new RequestManagementServiceContext(RmsStore.For(requestManagementConnectionString), logProvider);
        }

        public ILogProvider LogProvider { get; }
        public bool IsRequestManagementWorkflowsEnabled => true;
        public ManagementDataService ManagementDataService { get; }
        public ManagementService ManagementService { get; }

        public DbContextFactory DbContextFactory => new DbContextFactory(ManagementDataService);

        public WorkflowHost.SqlTracking.TrackingDbContext GetTrackingDbContext() => new WorkflowHost.SqlTracking.TrackingDbContext();

        /// <summary>All prompt requests with their request forms, for queries.</summary>
        public IQueryable<PromptRequestData> PromptRequests => ManagementDataService.AllPrompts();

        public bool RegisterExtension(IExtensionProvider extension)
        {
            if (extension == null || extensions.Contains(extension)) return false;
            extensions.Add(extension);
            return true;
        }

        public T GetExtension<T>() where T : class => extensions.OfType<T>().FirstOrDefault() ?? this as T;

        public Connection GetConnection(string name, ConnectionType type) => ManagementDataService.GetConnections(type).FirstOrDefault(c => c.Name == name);

        public ApprovalMatrix GetApprovalMatrix(string tierName) => ManagementDataService.GetApprovalMatrix(tierName);

        public List<WorkflowInstanceData> GetAllInstances(int take, long? fromSurrogateInstanceId) => ManagementDataService.GetInstances(false, false, take, fromSurrogateInstanceId);
        public int GetAllInstancesCount() => ManagementDataService.GetInstances(false, false, null, null).Count;
        public List<WorkflowInstanceData> GetNotCompletedInstances(int take, long? fromSurrogateInstanceId) => ManagementDataService.GetInstances(true, false, take, fromSurrogateInstanceId);
        public int GetNotCompletedInstancesCount() => ManagementDataService.GetInstances(true, false, null, null).Count;
        public List<WorkflowInstanceData> GetRunnableInstances(int take, long? fromSurrogateInstanceId) => ManagementDataService.GetInstances(true, true, take, fromSurrogateInstanceId);
        public int GetRunnableInstancesCount() => ManagementDataService.GetInstances(true, true, null, null).Count;
        /// <summary>The instance's data; null when no stored request runs on it.</summary>
        public WorkflowInstanceData GetInstanceData(Guid instanceId) => ManagementDataService.GetInstances(false, false, null, null).FirstOrDefault(i => i.InstanceId == instanceId);
    }

    /// <summary>Opens query views on the request-management store.</summary>
    public class DbContextFactory
    {
        readonly ManagementDataService data;
        internal DbContextFactory(ManagementDataService data) { this.data = data; }
        public RmsDbContext Create() => new RmsDbContext(data);
    }

    public class RmsDbContext : IDisposable
    {
        internal RmsDbContext(ManagementDataService data)
        {
            RequestForms = data.GetRequestForms(null, null, null, null, true, false).AsQueryable();
            Users = data.GetUserIds().Select(data.GetUser).ToList().AsQueryable();
            PromptRequests = data.AllPrompts();
        }

        public IQueryable<RequestForm> RequestForms { get; }
        public IQueryable<User> Users { get; }
        public IQueryable<PromptRequestData> PromptRequests { get; }
        /// <summary>The forms are the store's own records, so changes made to them are already kept.</summary>
        public void SaveChanges() { }
        public void Dispose() { }
    }

    /// <summary>A request form's workflow instance.</summary>
    public class RequestWorkflowInstance
    {
        public Guid InstanceId { get; set; }
        public RequestForm RequestForm { get; set; }
    }

    public class ManagementDataService
    {
        readonly RmsStore store;
        internal ManagementDataService(RmsStore store) { this.store = store; }

        // ---- request forms ----

        public RequestForm GetRequestForm(long requestFormId)
        {
            lock (store) return store.Forms.FirstOrDefault(f => f.Id == requestFormId);
        }

        public IEnumerable<RequestForm> GetRequestForms(string requestedUserId, RequestFormState? state, long? startIndex, int? take, bool isIncludeDetails, bool isSortLatestFirst)
        {
            lock (store)
            {
                var forms = store.Forms.Where(f => (requestedUserId == null || f.SubmittedByUserId == requestedUserId) && (state == null || f.FormState == state) && (startIndex == null || f.Id >= startIndex));
                forms = isSortLatestFirst ? forms.OrderByDescending(f => f.Id) : forms.OrderBy(f => f.Id);
                return (take.HasValue ? forms.Take(take.Value) : forms).ToList();
            }
        }

        public IEnumerable<RequestForm> GetRequestFormsExcludingStates(string requestedUserId, long? startIndex, int? take, bool isIncludeDetails, bool isSortLatestFirst, params RequestFormState[] excludedStates)
            => GetRequestForms(requestedUserId, null, startIndex, null, isIncludeDetails, isSortLatestFirst)
                .Where(f => excludedStates == null || !excludedStates.Contains(f.FormState)).Take(take ?? int.MaxValue).ToList();

        public SubmittedRequestFormDetails GetSubmittedRequestFormDetails(long requestFormId)
        {
            var f = GetRequestForm(requestFormId);
            if (f == null) return null;
            return new SubmittedRequestFormDetails
            {
                Id = f.Id, Title = f.Title, SubmittedDate = f.SubmittedDate, LastModifiedDate = f.LastModifiedDate,
                RequestedUserId = f.SubmittedByUserId, RequestedByEmail = f.RequestedByEmail, MessageRecipientAddresses = f.MessageRecipientAddresses,
                State = f.FormState, RequestDefinitionId = f.RequestDefinitionId, RequestWorkflowInstanceId = f.RequestWorkflowInstanceId,
                SubmittedByUser = GetUser(f.SubmittedByUserId) ?? new User { UserId = f.SubmittedByUserId },
                Fields = f.Fields.ToList(), PendingFormFields = f.GetPendingFormFields(),
            };
        }

        public List<RequestFormFieldData> GetRequestFormFields(long requestFormId) => GetRequestForm(requestFormId)?.Fields.ToList() ?? new List<RequestFormFieldData>();

        /// <summary>Sets the named fields' values (adding fields not yet on the form).</summary>
        public void UpdateRequestFormFields(long requestFormId, IEnumerable<RequestFormFieldData> fields, string userId)
        {
            lock (store)
            {
                var form = store.Forms.FirstOrDefault(f => f.Id == requestFormId) ?? throw new InvalidOperationException($"Request form {requestFormId} not found.");
                foreach (var field in fields)
                {
                    var existing = form.Fields.FirstOrDefault(x => x.Name == field.Name);
                    if (existing == null) { field.Id = store.NextId(); form.Fields.Add(field); }
                    else { existing.Data = field.Data; existing.DataType = field.DataType; }
                }
                form.LastModifiedDate = DateTime.UtcNow;
            }
        }

        public List<RequestFormAttachmentData> GetRequestFormAttachments(long requestFormId) => GetRequestForm(requestFormId)?.Attachments.ToList() ?? new List<RequestFormAttachmentData>();

        public RequestFormAttachmentData GetRequestFormAttachmentByName(long requestFormId, string name) => GetRequestFormAttachments(requestFormId).FirstOrDefault(a => a.Name == name);

        public RequestFormAttachment AddRequestFormAttachment(long requestFormId, RequestFormAttachmentData attachment)
        {
            lock (store)
            {
                var form = store.Forms.FirstOrDefault(f => f.Id == requestFormId) ?? throw new InvalidOperationException($"Request form {requestFormId} not found.");
                attachment.AttachmentId = store.NextId();
                form.Attachments.Add(attachment);
                return new RequestFormAttachment
                {
                    RequestFormId = requestFormId,
                    AttachedResource = new Attachment { Id = attachment.AttachmentId, Name = attachment.Name, AttachmentCategory = attachment.AttachmentCategory, AttachmentFileType = attachment.AttachmentFileType },
                };
            }
        }

        // ---- approval tiers and participants ----

        public List<ApprovalTier> GetApprovalTiers()
        {
            lock (store) return store.Tiers.ToList();
        }

        public void AddApprovalTier(string tierName)
        {
            lock (store)
            {
                if (store.Tiers.Any(t => t.Name == tierName)) throw new InvalidOperationException($"Approval tier '{tierName}' already exists.");
                store.Tiers.Add(new ApprovalTier { Name = tierName });
            }
        }

        public void UpdateApprovalTier(string tierName, string newTierName)
        {
            lock (store)
            {
                if (store.Tiers.Any(t => t.Name == newTierName)) throw new InvalidOperationException($"Approval tier '{newTierName}' already exists.");
                Tier(tierName).Name = newTierName;
            }
        }

        public void DeleteApprovalTier(string tierName)
        {
            lock (store)
            {
                var tier = Tier(tierName);
                if (tier.Participants.Count > 0) throw new InvalidOperationException($"Approval tier '{tierName}' still has participants.");
                store.Tiers.Remove(tier);
            }
        }

        ApprovalTier Tier(string tierName) => store.Tiers.FirstOrDefault(t => t.Name == tierName) ?? throw new InvalidOperationException($"Approval tier '{tierName}' not found.");

        public ApprovalMatrix GetApprovalMatrix(string tierName)
        {
            lock (store)
            {
                var tier = store.Tiers.FirstOrDefault(t => t.Name == tierName);
                return tier == null ? null : new ApprovalMatrix { TierName = tier.Name, Participants = tier.Participants.ToList() };
            }
        }

        public void AddOrUpdateApprovalParticipant(string tierName, string userId, ParticipantRoles role, UserType type)
        {
            lock (store)
            {
                var tier = Tier(tierName);
                tier.Participants.RemoveAll(p => p.UserId == userId);
                tier.Participants.Add(new Participant { Id = store.NextId(), UserId = userId, ParticipantRole = role, Type = type });
            }
        }

        public void RemoveApprovalParticipant(string tierName, string userId)
        {
            lock (store) Tier(tierName).Participants.RemoveAll(p => p.UserId == userId);
        }

        public void RemoveApprovalParticipant(long participantId)
        {
            lock (store) foreach (var tier in store.Tiers) tier.Participants.RemoveAll(p => p.Id == participantId);
        }

        // ---- prompts ----

        /// <summary>The prompts put to a user (null: anyone) since a time, leaving out those in the given states.</summary>
        public IEnumerable<UserPromptRequest> GetUserPromptRequestsExcludingStates(string userId, DateTime? fromDateTime, long? startIndex, int? take, params PromptState[] excludedStates)
        {
            lock (store)
            {
                var prompts = store.Prompts.Where(p => (fromDateTime == null || p.RequestedTime >= fromDateTime)
                    && (excludedStates == null || !excludedStates.Contains(p.State))
                    && (userId == null || p.RespondedUserId == userId || (p.PromptRequestJson ?? "").Contains("\"" + userId + "\"")))
                    .OrderBy(p => p.RequestedTime).Skip((int)(startIndex ?? 0));
                return (take.HasValue ? prompts.Take(take.Value) : prompts).ToList();
            }
        }

        public List<PromptRequestData> GetPromptRequests(long requestFormId)
        {
            lock (store) return store.Prompts.Where(p => p.RelatedRequestFormId == requestFormId).ToList();
        }

        internal IQueryable<PromptRequestData> AllPrompts()
        {
            lock (store) return store.Prompts.ToList().AsQueryable();
        }

        public PromptRequestData GetPromptRequest(Guid promptId)
        {
            lock (store) return store.Prompts.FirstOrDefault(p => p.Id == promptId);
        }

        public List<PromptRequestData> GetInstancePrompts(Guid instanceId)
        {
            lock (store) return store.Prompts.Where(p => p.InstanceId == instanceId).ToList();
        }

        // ---- users ----

        public User GetUser(string userId)
        {
            lock (store) return store.Users.FirstOrDefault(u => string.Equals(u.UserId, userId, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<string> GetUserIds()
        {
            lock (store) return store.Users.Select(u => u.UserId).ToList();
        }

        public User AddUser(User user)
        {
            lock (store)
            {
                if (GetUser(user.UserId) != null) throw new InvalidOperationException($"User '{user.UserId}' already exists.");
                user.Id = store.NextId();
                store.Users.Add(user);
                return user;
            }
        }

        public User AddOrUpdateUser(User user)
        {
            lock (store)
            {
                user.Id = GetUser(user.UserId)?.Id ?? store.NextId();
                store.Users.RemoveAll(u => string.Equals(u.UserId, user.UserId, StringComparison.OrdinalIgnoreCase));
                store.Users.Add(user);
                return user;
            }
        }

        public void DeleteUser(string userId)
        {
            lock (store) store.Users.RemoveAll(u => string.Equals(u.UserId, userId, StringComparison.OrdinalIgnoreCase));
        }

        public RequestWorkflowInstance GetRequestWorkflowInstance(long requestFormId)
        {
            var form = GetRequestForm(requestFormId);
            return form?.RequestWorkflowInstanceId == null ? null : new RequestWorkflowInstance { InstanceId = form.RequestWorkflowInstanceId.Value, RequestForm = form };
        }

        /// <summary>Messages the running workflow wrote; no Workflow runtime runs here, so none.</summary>
        public List<Contracts.Models.Logs.WorkflowInstanceMessage> GetRequestWorkflowInstanceMessages(Guid instanceId) => new List<Contracts.Models.Logs.WorkflowInstanceMessage>();

        /// <summary>Prompts put to approvers, oldest first; completed ones only when asked.</summary>
        public List<PromptRequestData> GetApprovalRequests(bool isIncludeCompleted, long? startIndex, int? take)
        {
            lock (store)
            {
                var prompts = store.Prompts.Where(p => p.ParticipantRole == ParticipantRoles.Approver && (isIncludeCompleted || p.State == PromptState.Pending))
                    .OrderBy(p => p.RequestedTime).Skip((int)(startIndex ?? 0));
                return (take.HasValue ? prompts.Take(take.Value) : prompts).ToList();
            }
        }

        /// <summary>States in which a request is still open (its workflow not completed).</summary>
        static readonly RequestFormState[] open = { RequestFormState.Pending, RequestFormState.Submitted, RequestFormState.Waiting, RequestFormState.SentToApprover, RequestFormState.ApprovedPendingExecution, RequestFormState.Accepted, RequestFormState.Forwarded };

        /// <summary>The workflow instances of the stored requests (surrogate id: the request form's id), oldest first;
        /// runnable: open and not waiting for an answer to a prompt.</summary>
        internal List<WorkflowInstanceData> GetInstances(bool onlyNotCompleted, bool onlyRunnable, int? take, long? fromSurrogateInstanceId)
        {
            lock (store)
            {
                var instances = store.Forms.Where(f => f.RequestWorkflowInstanceId != null && (fromSurrogateInstanceId == null || f.Id >= fromSurrogateInstanceId)).OrderBy(f => f.Id)
                    .Select(f => new WorkflowInstanceData
                    {
                        SurrogateInstanceId = f.Id, InstanceId = f.RequestWorkflowInstanceId.Value, CreationTime = f.SubmittedDate, ExecutionStatus = f.FormState.ToString(),
                        WorkflowDefinitionName = store.RequestDefinitions.FirstOrDefault(d => d.Id == f.RequestDefinitionId)?.Name ?? f.Title, IsCompleted = !open.Contains(f.FormState),
                    })
                    .Where(i => (!onlyNotCompleted && !onlyRunnable) || (!i.IsCompleted && (!onlyRunnable || !store.Prompts.Any(p => p.InstanceId == i.InstanceId && p.PromptStatus == PromptState.Pending))));
                return (take.HasValue ? instances.Take(take.Value) : instances).ToList();
            }
        }

        public UserRequestsSummary GetUserRequestsSummary(string userId)
        {
            lock (store)
            {
                var mine = store.Forms.Where(f => f.SubmittedByUserId == userId).ToList();
                return new UserRequestsSummary
                {
                    UserId = userId,
                    Pending = mine.Count(f => open.Contains(f.FormState)),
                    Completed = mine.Count(f => !open.Contains(f.FormState)),
                    PendingApprovals = GetUserPromptRequestsExcludingStates(userId, null, null, null, PromptState.Responded, PromptState.Complete).Count(),
                };
            }
        }

        // ---- definitions and templates ----

        public RequestDefinition AddRequestDefinition(string name, string description, long requestFormTemplateId, long workflowDefinitionId)
        {
            lock (store)
            {
                var d = new RequestDefinition { Id = store.NextId(), Name = name, Description = description, RequestFormTemplateId = requestFormTemplateId, WorkflowDefinitionId = workflowDefinitionId };
                store.RequestDefinitions.Add(d);
                return d;
            }
        }

        public RequestDefinition UpdateRequestDefinition(long id, string name, string description, long requestFormTemplateId, long workflowDefinitionId)
        {
            lock (store)
            {
                var d = GetRequestDefinition(id) ?? throw new InvalidOperationException($"Request definition {id} not found.");
                d.Name = name; d.Description = description; d.RequestFormTemplateId = requestFormTemplateId; d.WorkflowDefinitionId = workflowDefinitionId;
                return d;
            }
        }

        public RequestDefinition GetRequestDefinition(long id)
        {
            lock (store) return store.RequestDefinitions.FirstOrDefault(d => d.Id == id);
        }

        public List<RequestDefinition> GetRequestDefinitions()
        {
            lock (store) return store.RequestDefinitions.ToList();
        }

        public void DeleteRequestDefinition(long id)
        {
            lock (store) store.RequestDefinitions.RemoveAll(d => d.Id == id);
        }

        public RequestFormTemplate AddRequestFormTemplate(string name)
        {
            lock (store)
            {
                var t = new RequestFormTemplate { Id = store.NextId(), Name = name };
                store.FormTemplates.Add(t);
                return t;
            }
        }

        public RequestFormTemplate UpdateRequestFormTemplate(long id, string name)
        {
            lock (store)
            {
                var t = GetRequestFormTemplate(id) ?? throw new InvalidOperationException($"Request form template {id} not found.");
                t.Name = name;
                return t;
            }
        }

        public RequestFormTemplate GetRequestFormTemplate(long id)
        {
            lock (store) return store.FormTemplates.FirstOrDefault(t => t.Id == id);
        }

        public List<RequestFormTemplate> GetRequestFormTemplates()
        {
            lock (store) return store.FormTemplates.ToList();
        }

        public void DeleteRequestFormTemplate(long id)
        {
            lock (store) store.FormTemplates.RemoveAll(t => t.Id == id);
        }

        public WorkflowDefinition AddWorkflowDefinition(string name, string version, WorkflowPackage package)
        {
            lock (store)
            {
                var d = new WorkflowDefinition { Id = store.NextId(), Name = name, Version = version, PackageJson = JsonConvert.SerializeObject(package) };
                store.WorkflowDefinitions.Add(d);
                return d;
            }
        }

        public WorkflowDefinition UpdateWorkflowDefinition(long id, string name, string version, WorkflowPackage package)
        {
            lock (store)
            {
                var d = GetWorkflowDefinition(id) ?? throw new InvalidOperationException($"Workflow definition {id} not found.");
                d.Name = name; d.Version = version; d.PackageJson = JsonConvert.SerializeObject(package);
                return d;
            }
        }

        public WorkflowDefinition GetWorkflowDefinition(long id)
        {
            lock (store) return store.WorkflowDefinitions.FirstOrDefault(d => d.Id == id);
        }

        public List<WorkflowDefinition> GetWorkflowDefinitions()
        {
            lock (store) return store.WorkflowDefinitions.ToList();
        }

        public void DeleteWorkflowDefinition(long id)
        {
            lock (store) store.WorkflowDefinitions.RemoveAll(d => d.Id == id);
        }

        public NotificationTemplate GetNotificationTemplate(string name)
        {
            lock (store) return store.NotificationTemplates.FirstOrDefault(t => t.Name == name);
        }

        public List<string> GetNotificationTemplateNames()
        {
            lock (store) return store.NotificationTemplates.Select(t => t.Name).ToList();
        }

        public void AddNotificationTemplates(string name, string content, string contentType)
        {
            lock (store)
            {
                if (GetNotificationTemplate(name) != null) throw new InvalidOperationException($"Notification template '{name}' already exists.");
                store.NotificationTemplates.Add(new NotificationTemplate { Name = name, Content = content, ContentType = contentType });
            }
        }

        public void UpdateNotificationTemplates(string name, string content, string contentType)
        {
            lock (store)
            {
                var t = GetNotificationTemplate(name) ?? throw new InvalidOperationException($"Notification template '{name}' not found.");
                t.Content = content; t.ContentType = contentType;
            }
        }

        public void DeleteNotificationTemplates(string name)
        {
            lock (store) store.NotificationTemplates.RemoveAll(t => t.Name == name);
        }

        // ---- connections ----

        public IEnumerable<Connection> GetConnections(ConnectionType type)
        {
            lock (store) return store.Connections.Where(c => c.Type == type).ToList();
        }

        public Connection GetConnection(Guid id)
        {
            lock (store) return store.Connections.FirstOrDefault(c => c.Id == id);
        }

        public Connection AddConnection(Connection connection)
        {
            lock (store)
            {
                if (store.Connections.Any(c => c.Name == connection.Name && c.Type == connection.Type)) throw new InvalidOperationException($"Connection '{connection.Name}' already exists.");
                if (connection.Id == Guid.Empty) connection.Id = Guid.NewGuid();
                store.Connections.Add(connection);
                return connection;
            }
        }

        public Connection UpdateConnection(Connection connection)
        {
            lock (store)
            {
                var index = store.Connections.FindIndex(c => c.Id == connection.Id);
                if (index < 0) throw new InvalidOperationException($"Connection {connection.Id} not found.");
                store.Connections[index] = connection;
                return connection;
            }
        }

        public void DeleteConnection(Guid id)
        {
            lock (store) store.Connections.RemoveAll(c => c.Id == id);
        }
    }

    public class UpdatePromptResponseResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public PromptRequestData PromptRequest { get; set; }
    }

    public class ManagementService
    {
        readonly RmsStore store;
        internal ManagementService(RmsStore store) { this.store = store; }

        /// <summary>Stores the request form; with isStartWorkflow it also gets a workflow instance id (nothing runs on it here).</summary>
        public CreateRequestWorkflowResult CreateRequestWorkflow(long requestDefinitionId, string title, ICollection<RequestFormFieldData> fields,
            ICollection<RequestFormAttachmentData> attachments, string userId, bool isStartWorkflow)
        {
            lock (store)
            {
                var form = new RequestForm
                {
                    Id = store.NextId(), Title = title, RequestDefinitionId = requestDefinitionId, SubmittedByUserId = userId,
                    SubmittedDate = DateTime.UtcNow, FormState = RequestFormState.Submitted,
                    RequestWorkflowInstanceId = isStartWorkflow ? Guid.NewGuid() : (Guid?)null,
                };
                foreach (var f in fields ?? new List<RequestFormFieldData>()) { f.Id = store.NextId(); form.Fields.Add(f); }
                foreach (var a in attachments ?? new List<RequestFormAttachmentData>()) { a.AttachmentId = store.NextId(); form.Attachments.Add(a); }
                store.Forms.Add(form);
                // What a started approval workflow asks first: the first approval tier approves or rejects.
                var tier = store.Tiers.FirstOrDefault(t => t.Participants.Count > 0);
                if (isStartWorkflow && tier != null)
                {
                    form.FormState = RequestFormState.Waiting;
                    store.Prompts.Add(new PromptRequestData
                    {
                        Id = Guid.NewGuid(), InstanceId = form.RequestWorkflowInstanceId.Value, ParticipantRole = ParticipantRoles.Approver,
                        RelatedRequestFormId = form.Id, RelatedRequestForm = form, RequestedUserId = userId, RequestedTime = DateTime.UtcNow, PromptStatus = PromptState.Pending,
                        PromptRequestJson = JsonConvert.SerializeObject(new { Tier = tier.Name, Participants = tier.Participants.Select(p => p.UserId) }),
                    });
                }
                return new CreateRequestWorkflowResult { InstanceId = form.RequestWorkflowInstanceId, RequestFormId = form.Id };
            }
        }

        public void CancelRequestWorkflow(long requestFormId)
        {
            lock (store)
            {
                var form = store.Forms.FirstOrDefault(f => f.Id == requestFormId) ?? throw new InvalidOperationException($"Request form {requestFormId} not found.");
                form.FormState = RequestFormState.Canceled;
                form.LastModifiedDate = DateTime.UtcNow;
                foreach (var p in store.Prompts.Where(p => p.RelatedRequestFormId == requestFormId && p.PromptStatus == PromptState.Pending)) p.PromptStatus = PromptState.Complete;
            }
        }

        public List<PromptRequestData> GetInstancePrompts(Guid instanceId)
        {
            lock (store) return store.Prompts.Where(p => p.InstanceId == instanceId).ToList();
        }

        public void SaveAttachmentContentAsStream(long requestFormId, Attachment attachment, System.IO.Stream content)
        {
            using (var buffer = new System.IO.MemoryStream())
            {
                content.CopyTo(buffer);
                lock (store) store.AttachmentContents[attachment.Id] = buffer.ToArray();
            }
        }

        /// <summary>The stored content of an attachment; null when none was saved.</summary>
        public byte[] GetAttachmentContentAsBytes(long attachmentId)
        {
            lock (store) return store.AttachmentContents.TryGetValue(attachmentId, out var bytes) ? bytes : null;
        }

        /// <summary>Where the attachment's content is served from (relative to the request-management service).</summary>
        public string GetAttachmentContentUri(RequestFormAttachmentData attachment)
            => attachment == null ? null : $"attachments/{attachment.AttachmentId}/{Uri.EscapeDataString(attachment.Name ?? "")}";

        /// <summary>Starting an authored workflow package needs the Workflow runtime, which does not run here.</summary>
        public Guid CreateWorkflow(object package, object inputs, System.Activities.WorkflowIdentity identity, bool isStart)
            => throw new NotSupportedException("Workflow packages cannot run: no Workflow runtime is available.");

        public void CancelWorkflow(Guid instanceId) => EndInstance(instanceId, RequestFormState.Canceled);
        public void TerminateWorkflow(Guid instanceId, string reason) => EndInstance(instanceId, RequestFormState.Failed);
        public void AbortWorkflow(Guid instanceId, string reason) => EndInstance(instanceId, RequestFormState.Error);

        void EndInstance(Guid instanceId, RequestFormState state)
        {
            lock (store)
            {
                var form = store.Forms.FirstOrDefault(f => f.RequestWorkflowInstanceId == instanceId) ?? throw new InvalidOperationException($"Workflow instance {instanceId} not found.");
                form.FormState = state;
                form.LastModifiedDate = DateTime.UtcNow;
                foreach (var p in store.Prompts.Where(p => p.InstanceId == instanceId && p.PromptStatus == PromptState.Pending)) p.PromptStatus = PromptState.Complete;
            }
        }

        /// <summary>Records a participant's answer to a pending prompt; a prompt already answered refuses it.</summary>
        public UpdatePromptResponseResult UpdatePromptResponse(PromptResponse response)
        {
            lock (store)
            {
                var prompt = store.Prompts.FirstOrDefault(p => p.Id == response.PromptRequestId);
                if (prompt == null) return new UpdatePromptResponseResult { IsSuccess = false, Message = $"Prompt {response.PromptRequestId} not found." };
                if (prompt.PromptStatus != PromptState.Pending)
                {
                    prompt.StateReason = "The prompt was already answered.";
                    return new UpdatePromptResponseResult { IsSuccess = true, PromptRequest = prompt };
                }
                prompt.PromptResponseJson = response.ResponseJson;
                prompt.RespondedUserId = response.RespondedUserId;
                prompt.ResponseReason = response.ResponseReason;
                prompt.PromptStatus = PromptState.Responded;
                prompt.RespondedTime = DateTime.UtcNow;
                prompt.StateReason = "OK";
                var approved = string.Equals((response.ResponseJson ?? "").Trim().Trim('"'), "ok", StringComparison.OrdinalIgnoreCase);
                prompt.RelatedRequestForm.FormState = approved ? RequestFormState.Accepted : RequestFormState.Rejected;
                prompt.RelatedRequestForm.LastModifiedDate = DateTime.UtcNow;
                return new UpdatePromptResponseResult { IsSuccess = true, PromptRequest = prompt };
            }
        }
    }
}
