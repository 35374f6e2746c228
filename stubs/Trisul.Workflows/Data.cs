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

namespace Trisul.Workflows.RequestManagement.Data.Approval
{
    public class ApprovalTier
    {
        public string Name { get; set; }
        public List<Participant> Participants { get; set; } = new List<Participant>();
    }

    /// <summary>A question put to a participant (e.g. an approver) for one request form.</summary>
    public class PromptRequestData
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public Guid InstanceId { get; set; }
        public ParticipantRoles ParticipantRole { get; set; }
        public long RelatedRequestFormId { get; set; }
        public Submission.RequestForm RelatedRequestForm { get; set; }
        public string PromptRequestJson { get; set; }
        public string PromptResponseJson { get; set; }
        public DateTime RequestedTime { get; set; }
        public string RequestedUserId { get; set; }
        public string RespondedUserId { get; set; }
        public string ResponseReason { get; set; }
        public PromptState PromptStatus { get; set; }
        public PromptState State { get => PromptStatus; set => PromptStatus = value; }
        /// <summary>Why the last response was accepted ("OK") or refused.</summary>
        public string StateReason { get; set; }
    }
}
