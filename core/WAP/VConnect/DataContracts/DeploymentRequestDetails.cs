/*
 * Defines the API shapes for a deployment request: the full info record with a string id and a
 * fixed Type, a wrapper around that record, the VM definitions with a request-form attachment, and
 * the attachment itself. The attachment can be built from stored attachment data through
 * DataMapper. Callers fill the other classes.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using System;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using System.Collections.Generic;
using Trisul.Workflows.Contracts.Models.RequestForm;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DeploymentRequestParamsOut
    {
        public List<VirtualMachineDefOut> VmDefs{ get; set; }
        public RequestFormAttachment Attachment { get; set; }
    }


    public class RequestFormAttachment
    {
        public string Name { get; set; }
        public RequestAttachmentCategory AttachmentCategory { get; set; }
        public long AttachmentId { get; set; }
        public string AttachmentFileType { get; set; }
        public string Url { get; set; }

        public RequestFormAttachment()
        {
        }

        /// <summary>
        /// Fills this attachment from stored attachment data through DataMapper.Map. The
        /// parameterless constructor leaves every field unset.
        /// </summary>
        public RequestFormAttachment(RequestFormAttachmentData data)
        {
            DataMapper.Map<RequestFormAttachmentData, RequestFormAttachment>(data, this);
        }
    }

    

    public class DeploymentRequestDetails
    {      
        public DeploymentRequestInfoOut DeploymentRequest { get; set; }
    }

    public class DeploymentRequestInfoOut
    {
        public string id
        {
            get
            {
                // Gives DeploymentRequestId as text, so 1001 gives "1001".
                return DeploymentRequestId.ToString();
            }
        }

        public long DeploymentRequestId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ResourceGroupId is nullable and stays null when no resource group is set.
        /// </summary>
        public long? ResourceGroupId { get; set; }
        public string ResourceGroupName { get; set; }
        public string DeploymentTemplateJson { get; set; }
        public string StatusString { get; set; }
        public string Status { get; set; }

        public string Type
        {
            get
            {
                // A fixed marker that names this kind of record for consumers.
                return "DeploymentRequestDetails";
            }
        }

        /// <summary>
        /// Null until it is set.
        /// </summary>
        public RequestType? RequestType  {get; set; }
        public DateTime CreatedDateTime { get; set; }  
        public string CreatedBy { get; set; }  
        public string Subscription_Id { get; set; }
        public string SubscriptionName { get; set; }        
        public string Message { get; set; }      
        public string MessageDetails { get; set; }   
        public bool UserHasContributorAccess { get; set; }       
        public List<ParamVal> CustomParameters { get; set; }    // Custom parameter specific to request forms
        public Guid? RequestWorkflowInstanceId { get; set; }    // Request workflow instance Id (if associated with request form request type)        
        public long? RequestFormId { get; set; }                // Associated request form Id (of the above request workflow instance if any)
        public DeploymentRequestTemplate DeploymentTemplate { get; set; }
        public List<PromptInfoOut> Prompts { get; set; }
        /// <summary>
        /// DeploymentName is separate from Name and is not derived from it here.
        /// </summary>
        public string DeploymentName { get; set; }
    }
}
