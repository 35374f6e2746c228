// Stands in for the contracts of the Trisul (also published as Lanvitor) request-management and workflow
// library (Trisul.Workflows.Contracts): request forms, approval participants, prompts, connections,
// workflow store and tracking records, as data the project reads and writes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Trisul.Workflows.Contracts.Models.RequestForm
{
    public enum RequestAttachmentCategory { None, SingleFile }

    /// <summary>The same categories under the name some callers use.</summary>
    public static class RequestFormAttachmentCategory
    {
        public const RequestAttachmentCategory None = RequestAttachmentCategory.None;
        public const RequestAttachmentCategory SingleFile = RequestAttachmentCategory.SingleFile;
    }

    public enum RequestFormFieldDataType { String, BigInt, Boolean, ReferenceLink, Integer, Text, Other }

    /// <summary>One field of a submitted form: name, type and value as text.</summary>
    public class RequestFormFieldData
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public RequestFormFieldDataType DataType { get; set; }
        public string Data { get; set; }
        /// <summary>The caller's own type name of an Other field.</summary>
        public string CustomType { get; set; }

        public int ReadAsNumber() { return int.Parse(Data, System.Globalization.CultureInfo.InvariantCulture); }
        public string ReadAsString() { return Data; }
    }

    public class RequestFormField
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public bool Editable { get; set; }
        public string InputValidation { get; set; }
    }

    public class RequestFormAttachmentData
    {
        public long AttachmentId { get; set; }
        public string Name { get; set; }
        public RequestAttachmentCategory AttachmentCategory { get; set; }
        public string AttachmentFileType { get; set; }
        public string Url { get; set; }
    }

    public class SubmittedRequestFormDetails
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public DateTime SubmittedDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string RequestedUserId { get; set; }
        public string RequestedByEmail { get; set; }
        public string MessageRecipientAddresses { get; set; }
        public RequestManagement.RequestFormState State { get; set; }
        public long RequestDefinitionId { get; set; }
        public Guid? RequestWorkflowInstanceId { get; set; }
        public RequestManagement.User SubmittedByUser { get; set; }
        public List<RequestFormFieldData> Fields { get; set; } = new List<RequestFormFieldData>();
        public List<RequestFormField> PendingFormFields { get; set; } = new List<RequestFormField>();
    }
}

namespace Trisul.Workflows.Contracts.Models.RequestManagement
{
    public enum RequestFormState
    {
        Pending, Submitted, Waiting, Accepted, Forwarded, SentToApprover, SubmittedNotApproved, ApprovedPendingExecution,
        Denied, Rejected, Canceled, OrderCancelled, Error, Failed, AdminExecutionFailed, AdminCompleted, Completed
    }

    public enum PromptState { Pending, Responded, Complete, Completed = Complete }

    public enum ParticipantRoles { Approver, Admin, Contributor, Inform, SelectChoice, Tier1, Tier2 }

    public enum UserType { Unknown, User, Group }

    public class User
    {
        public User() { }

        /// <summary>A copy of the user's stored record.</summary>
        public User(User user)
        {
            Id = user.Id; UserId = user.UserId; Name = user.Name; EmailId = user.EmailId; Source = user.Source; ApiVersion = user.ApiVersion;
            Company = user.Company; Department = user.Department; BusinessUnit = user.BusinessUnit; ManagerUserId = user.ManagerUserId; Type = user.Type;
        }

        public long Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string EmailId { get; set; }
        /// <summary>The same values under the names the admin API uses.</summary>
        [JsonIgnore] public string DisplayName { get => Name; set => Name = value; }
        [JsonIgnore] public string EmailAddress { get => EmailId; set => EmailId = value; }
        /// <summary>Where the user record came from (e.g. the directory it was read from).</summary>
        public string Source { get; set; }
        public string ApiVersion { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string BusinessUnit { get; set; }
        public string ManagerUserId { get; set; }
        public UserType Type { get; set; }

        /// <summary>The user's properties by name, those that are set.</summary>
        public System.Collections.Generic.Dictionary<string, string> GetPropertiesAsDict() => new System.Collections.Generic.Dictionary<string, string>
        {
            { nameof(Name), Name }, { nameof(EmailId), EmailId }, { nameof(Company), Company },
            { nameof(Department), Department }, { nameof(BusinessUnit), BusinessUnit }, { nameof(ManagerUserId), ManagerUserId },
        }.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);
    }

    public class Participant
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public ParticipantRoles ParticipantRole { get; set; }
        public UserType Type { get; set; }
    }

    /// <summary>The participants of one approval tier.</summary>
    public class ApprovalMatrix
    {
        public string TierName { get; set; }
        public List<Participant> Participants { get; set; } = new List<Participant>();
    }

    /// <summary>A prompt put to an approver.</summary>
    public class ApprovalRequest : UserPromptRequest
    {
        public ApprovalRequest() { }

        public ApprovalRequest(IUserPromptRequest p)
        {
            Id = p.Id; Index = p.Index; InstanceId = p.InstanceId; RelatedRequestFormId = p.RelatedRequestFormId; ParticipantRole = p.ParticipantRole;
            PromptRequestJson = p.PromptRequestJson; PromptResponseJson = p.PromptResponseJson; ResponseReason = p.ResponseReason;
            RequestedTime = p.RequestedTime; RequestedUserId = p.RequestedUserId; RespondedTime = p.RespondedTime; RespondedUserId = p.RespondedUserId; State = p.State;
        }
    }

    /// <summary>A prompt offering a choice among strings.</summary>
    public class StringChoicePrompt
    {
        public string Message { get; set; }
        public List<string> Choices { get; set; } = new List<string>();
    }

    /// <summary>A participant's answer to a prompt request.</summary>
    public class PromptResponse
    {
        public Guid PromptRequestId { get; set; }
        public string ResponseJson { get; set; }
        public string ResponseReason { get; set; }
        public string RespondedUserId { get; set; }
    }

    /// <summary>A question put to a participant (e.g. an approver) for one request, and its answer.</summary>
    public interface IUserPromptRequest
    {
        Guid Id { get; }
        int Index { get; }
        Guid InstanceId { get; }
        long? RelatedRequestFormId { get; }
        ParticipantRoles ParticipantRole { get; }
        string PromptRequestJson { get; }
        string PromptResponseJson { get; }
        string ResponseReason { get; }
        DateTime RequestedTime { get; }
        string RequestedUserId { get; }
        DateTime? RespondedTime { get; }
        string RespondedUserId { get; }
        PromptState State { get; }
    }

    public class UserPromptRequest : IUserPromptRequest
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public Guid InstanceId { get; set; }
        public long? RelatedRequestFormId { get; set; }
        public ParticipantRoles ParticipantRole { get; set; }
        public string PromptRequestJson { get; set; }
        public string PromptResponseJson { get; set; }
        public string ResponseReason { get; set; }
        public DateTime RequestedTime { get; set; }
        public string RequestedUserId { get; set; }
        public DateTime? RespondedTime { get; set; }
        public string RespondedUserId { get; set; }
        public PromptState State { get; set; }
    }

    public class SubmitRequestInput
    {
        public long RequestDefinitionId { get; set; }
        public string Title { get; set; }
        public List<RequestForm.RequestFormFieldData> Fields { get; set; } = new List<RequestForm.RequestFormFieldData>();
        public List<RequestForm.RequestFormAttachmentData> Attachments { get; set; } = new List<RequestForm.RequestFormAttachmentData>();
        public bool IsStartWorkFlow { get; set; }
    }

    public class CreateRequestWorkflowResult
    {
        public Guid? InstanceId { get; set; }
        public long? RequestFormId { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.Connections
{
    public enum ConnectionType { Custom, Http, Smtp, Imap, FileShare, VConnectV1 }

    /// <summary>A named connection kept by the request-management service. A connection stored as one of the
    /// typed kinds below keeps its settings itself; one added as a plain connection keeps them as JSON.</summary>
    public class Connection
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ConnectionType Type { get; set; }
        public string ConnectionDataJson { get; set; }

        public T GetConnection<T>() => JsonConvert.DeserializeObject<T>(ConnectionDataJson ?? JsonConvert.SerializeObject(this));
    }

    public class BasicHttpConnection : Connection
    {
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsSkipServerCertValidation { get; set; }
    }

    public class SmtpConnection : Connection
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool IsUseSsl { get; set; }
        public string UserName { get; set; }
        public string SmtpUserPassword { get; set; }
    }

    public class ImapConnection : Connection
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool IsUseSsl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class FileShareConnection : Connection
    {
        public string Path { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.Logs
{
    public class WorkflowInstanceMessage
    {
        public Guid InstanceId { get; set; }
        public string Message { get; set; }
        public string Duration { get; set; }
        public string MessageType { get; set; }
        public string WorkflowActivityName { get; set; }
        public string WorkflowSequenceName { get; set; }
        public string ClientRequestId { get; set; }
        public DateTime TimeStampUtc { get; set; }
        public string WorkflowInstanceMessageStatus { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.Tracking
{
    /// <summary>A workflow tracking record (what the Workflow runtime's tracking participant writes).</summary>
    public class TrackingEvent
    {
        public long Id { get; set; }
        public Guid WorkflowInstanceId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class WorkflowInstanceEvent : TrackingEvent
    {
        public string EventType { get; set; }
        public string State { get; set; }
        public string Reason { get; set; }
        public string TerminationException { get; set; }
    }

    public class ActivityInstanceEvent : TrackingEvent
    {
        public string TrackedActivityInstanceState { get; set; }
        public string ActivityDefinitionId { get; set; }
        public string ActivityType { get; set; }
        public string ActivityTypeAssemblyQualifiedName { get; set; }
        public string FaultPropagationActivityTypeAssemblyQualifiedName { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string Exception { get; set; }
        public string JsonData { get; set; }
        public string PayloadType { get; set; }
    }

    public class BookmarkResumptionEvent : TrackingEvent
    {
        public Guid BookmarkScopeId { get; set; }
        public string Bookmark { get; set; }
        public string BookmarkType { get; set; }
        public string OwnerActivity { get; set; }
    }

    public class CustomTrackingEvent : TrackingEvent
    {
        public string Name { get; set; }
        public string ActivityDefinitionId { get; set; }
        public string ActivityInstanceId { get; set; }
        public string ActivityType { get; set; }
        public string ActivityTypeAssemblyQualifiedName { get; set; }
    }

    public class ExtendedActivityEvent : TrackingEvent
    {
        public string ActivityType { get; set; }
        public string ActivityTypeAssemblyQualifiedName { get; set; }
        public string NodeId { get; set; }
        public string Schema { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.Reporting
{
    public class UserRequestsSummary
    {
        public string UserId { get; set; }
        public int Pending { get; set; }
        public int Completed { get; set; }
        public int PendingApprovals { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.Templates
{
    public class NotificationTemplateInfo
    {
        public NotificationTemplateInfo() { }

        public NotificationTemplateInfo(global::Trisul.Workflows.RequestManagement.Data.Definitions.NotificationTemplate template)
        {
            Name = template?.Name;
            Content = template?.Content;
            ContentType = template?.ContentType;
        }

        public string Name { get; set; }
        public string Content { get; set; }
        public string ContentType { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.WorkflowStore
{
    public class WorkflowInstanceData
    {
        public long SurrogateInstanceId { get; set; }
        public Guid InstanceId { get; set; }
        public string WorkflowDefinitionName { get; set; }
        public string ExecutionStatus { get; set; }
        public bool IsCompleted { get; set; }
        public DateTime? CreationTime { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.WorkflowStore
{
    /// <summary>What a workflow definition runs: an activity type, or XAML.</summary>
    public class WorkflowPackage
    {
        public string ActivityTypeAssemblyQualifiedName { get; set; }
        public Activities.WorkflowDefinitionPackageType PackageType { get; set; }
        public XamlDefinition Xaml { get; set; }
    }

    public class XamlDefinition
    {
        public string Xaml { get; set; }
        public string LocalAssemblyPath { get; set; }
    }
}

namespace Trisul.Workflows.Contracts.Models.Activities
{
    public enum WorkflowDefinitionPackageType { Default, Xaml }
}
