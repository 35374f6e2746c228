/*
 * Shapes one deployment and its status for API output. The data constructor copies the name,
 * resource details, template JSON, status and messages from stored deployment data. The caller
 * fills the timing, agent, connection and request fields. A string id and a fixed Type sit beside
 * the numeric DeploymentId for list consumers.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DeploymentInfoOut
    {
        public DeploymentInfoOut()
        {
        }

        /// <summary>A stored deployment as the API returns it (as the deployment lists map it).</summary>
        public DeploymentInfoOut(SelbeLix.Operations.Common.IDeploymentData data)
        {
            DeploymentId = data.DeploymentId;
            // Name and DisplayName both start as the deployment name.
            Name = DisplayName = data.DeploymentName;
            ResourceId = data.ResourceId;
            ResourceName = data.ResourceName;
            ResourceType = data.ResourceType;
            OperationTemplateJson = data.OperationTemplateJson;
            // Status holds the enum member name of the stored status; StatusString is copied on
            // its own.
            Status = data.Status.ToString();
            StatusString = data.StatusString;
            Message = data.Message;
            Exception = data.Exception;
            // The owner id becomes SubscriptionId. Subscription_Id is a separate property that
            // this constructor leaves null.
            SubscriptionId = data.OwnerId;
        }

        public string id
        {
            get
            {
                // Gives DeploymentId as text, so 42 gives "42".
                return DeploymentId.ToString();
            }
        }

        public long DeploymentId { get; set; }        
        public string Name { get; set; }        
        public string ResourceType { get; set; }      
        public string ResourceId { get; set; }        
        public string ResourceName { get; set; }
        public string OperationTemplateJson { get; set; }
        public string Type
        {
            get
            {
                return "DeploymentOperations";
            }
        }
        public string DisplayName { get; set; }        
        public string StatusString { get; set; }
        public string Status { get; set; }      
        public string Message { get; set; }       
        public string Exception { get; set; }        
        /// <summary>
        /// The data constructor does not set this, so it stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreatedOn { get; set; }       
        public DateTime? StartTime { get; set; }       
        public DateTime? CompletedTime { get; set; }        
        public string AgentId { get; set; }        
        public string SubscriptionId { get; set; }        
        public string Subscription_Id { get; set; }        
        public string PlatformConnectionId { get; set; }      
        public ConnectionTypeEnum? PlatformConnectionType { get; set; }       
        public long DeploymentRequestId { get; set; }
    }
}
