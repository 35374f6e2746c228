// Stands in for the stored records of the Trisul (Lanvitor) request-management service: submitted request
// forms, approval tiers and prompt requests (Trisul.Workflows.RequestManagement.Data.*).
using System;
using System.Collections.Generic;
using System.Linq;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;

namespace Trisul.Workflows.RequestManagement.Data.Submission
{
    public class RequestForm
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public long RequestDefinitionId { get; set; }
        public string SubmittedByUserId { get; set; }
        public string RequestedUserId { get => SubmittedByUserId; set => SubmittedByUserId = value; }
        public string RequestedByEmail { get; set; }
        public string MessageRecipientAddresses { get; set; }
        public DateTime SubmittedDate { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public RequestFormState FormState { get; set; }
        public RequestFormState State { get => FormState; set => FormState = value; }
        public Guid? RequestWorkflowInstanceId { get; set; }
        public List<RequestFormFieldData> Fields { get; set; } = new List<RequestFormFieldData>();
        public List<RequestFormAttachmentData> Attachments { get; set; } = new List<RequestFormAttachmentData>();

        /// <summary>The form's fields as still editable while the request waits.</summary>
        public List<RequestFormField> GetPendingFormFields() => Fields.Select(f => new RequestFormField
        {
            Id = f.Id, Name = f.Name, Type = f.DataType.ToString(), Value = f.Data,
            Editable = FormState == RequestFormState.Submitted || FormState == RequestFormState.Waiting || FormState == RequestFormState.Pending,
        }).ToList();
    }
}

namespace Trisul.Workflows.RequestManagement.Data.Submission
{
    /// <summary>A stored attachment of a request form.</summary>
    public class Attachment
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public RequestAttachmentCategory AttachmentCategory { get; set; }
        public string AttachmentFileType { get; set; }
    }

    public class RequestFormAttachment
    {
        public long RequestFormId { get; set; }
        public Attachment AttachedResource { get; set; }
    }
}

namespace Trisul.Workflows.RequestManagement.Data.Approval
{
    public class ApprovalTier
    {
        public string Name { get; set; }
        public List<Participant> Participants { get; set; } = new List<Participant>();
    }

    /// <summary>A stored prompt request with its request form.</summary>
    public class PromptRequestData : UserPromptRequest
    {
        public Submission.RequestForm RelatedRequestForm { get; set; }
        public PromptState PromptStatus { get => State; set => State = value; }
        /// <summary>Why the last response was accepted ("OK") or refused.</summary>
        public string StateReason { get; set; }
    }
}

namespace Trisul.Workflows.RequestManagement.Data.Definitions
{
    public class RequestDefinition
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long RequestFormTemplateId { get; set; }
        public long WorkflowDefinitionId { get; set; }
    }

    public class RequestFormTemplate
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class WorkflowDefinition
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string PackageJson { get; set; }

        public Contracts.Models.WorkflowStore.WorkflowPackage GetWorkflowPackage()
            => PackageJson == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Contracts.Models.WorkflowStore.WorkflowPackage>(PackageJson);
    }

    public class NotificationTemplate
    {
        public string Name { get; set; }
        public string Content { get; set; }
        public string ContentType { get; set; }
    }
}
