/*
 * Plain data contracts for request management: submitted form field versions, request forms with
 * their definition, workflow definitions, and inputs for status updates and workflow instance
 * operations. A RequestFormOut carries its RequestDefinition, the current field set and every
 * field version as nested objects, and its constructor creates all three so none starts null.
 * WorkflowDefinitionBase can be built from the stored workflow definition through an explicit
 * conversion, and two subclasses add assembly-based or XAML-based details.
 */
using Trisul.Workflows.Contracts.Models.Activities;
using Trisul.Workflows.Contracts.Models.RequestForm;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.RequestManagement
{
    /// <summary>
    /// One submitted version of a request form's field values.
    /// </summary>
    public class RequestFormFieldsOut
    {
        public long Id { get; set; }

        public long RequestFormId { get; set; }

        public string Description { get; set; }

        public byte[] FieldData { get; set; }

        public string SubmittedByUserId { get; set; }
        public DateTime SubmittedDate { get; set; }
        public List<RequestFormFieldData> RequestFormFieldData { get; set; }
        
        /// <summary>
        /// Starts with an empty list so callers can add field data without a null check.
        /// </summary>
        public RequestFormFieldsOut()
        {
            RequestFormFieldData = new List<RequestFormFieldData>();
        }
    }

    public class RequestFormOut
    {
        public long Id { get; set; }

        public string Title { get; set; }

        public long RequestDefinitionId { get; set; }

        public RequestDefinition Definition { get; set; }

        public byte[] OutputData { get; set; }

        public Trisul.Workflows.Contracts.Models.RequestManagement.RequestFormState FormState { get; set; }

        public string FormStateMessages { get; set; }

        public string RequestStatus { get; set; } 

        public string RequestStatusMessages { get; set; }

        public string SubmittedByUserId { get; set; }

        public DateTime SubmittedDate { get; set; }

        /// <summary>
        /// Nullable id of the current field set, kept apart from CurrentFields: because the
        /// constructor always creates CurrentFields, a null id does not mean CurrentFields is null.
        /// </summary>
        public long? CurrentFieldsId { get; set; }

        public RequestFormFieldsOut CurrentFields { get; set; }

        /// <summary>
        /// Each entry is one submitted version, and CurrentFields is a separate reference rather
        /// than an index into this collection.
        /// </summary>
        public ICollection<RequestFormFieldsOut> FieldVersions { get; set; }

        /// <summary>
        /// The nested objects are created up front, so they are never null on a new instance even
        /// before loading.
        /// </summary>
        public RequestFormOut()
        {
            Definition = new RequestDefinition();
            CurrentFields = new RequestFormFieldsOut();
            FieldVersions = new List<RequestFormFieldsOut>();
        }
    }

    public class WorkflowDefinitionBase
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// When built through the explicit conversion, this falls back to Default if the stored
        /// definition returns no package.
        /// </summary>
        public WorkflowDefinitionPackageType PackageType { get; set; }

        /// <summary>The stored workflow definition of the request-management service, without its package.</summary>
        public static explicit operator WorkflowDefinitionBase(Trisul.Workflows.RequestManagement.Data.Definitions.WorkflowDefinition definition)
            => definition == null ? null : new WorkflowDefinitionBase { Id = definition.Id, Name = definition.Name, Version = definition.Version, PackageType = definition.GetWorkflowPackage()?.PackageType ?? WorkflowDefinitionPackageType.Default };
    }

    /// <summary>
    /// The conversion operator creates only the base type, so it never yields this subclass or
    /// fills ActivityTypeAssemblyQualifiedName.
    /// </summary>
    public class AssemblyWorkflowDefinition : WorkflowDefinitionBase
    {
        public string ActivityTypeAssemblyQualifiedName { get; set; }
    }

    /// <summary>
    /// Likewise never produced by the conversion operator, so Xaml and LocalAssemblyPath must be
    /// set by whoever builds the instance.
    /// </summary>
    public class XamlWorkflowDefinition : WorkflowDefinitionBase
    {
        public string Xaml { get; set; }

        public string LocalAssemblyPath { get; set; }
    }

    public class RequestFormDefinition
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class RequestDefinition
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Links to the form template and the workflow definition only by id, with no nested
        /// objects to load.
        /// </summary>
        public long RequestFormTemplateId { get; set; }
        
        public long WorkflowDefinitionId { get; set; }
    }

    public class UpdateRequestFormStatusInput
    {
        public string SubscriptionId { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Identifies the form whose status changes, and StatusString carries the new status as
        /// text rather than as a RequestFormState value.
        /// </summary>
        public long RequestFormId { get; set; }

        public string StatusString { get; set; }
    }

    public class WorkflowInstanceOperationInput
    {
        /// <summary>
        /// Workflow instances are keyed by a Guid, unlike the long ids of forms and definitions.
        /// </summary>
        public Guid InstanceId { get; set; }

        public string Reason { get; set; }
    }
}
