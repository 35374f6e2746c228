using System;
using System.Collections.Generic;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// A workflow prompt of a deployment request (an approval or a choice), with its response.
    /// </summary>
    public class PromptInfoOut
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public Guid InstanceId { get; set; }
        public long RequestFormId { get; set; }
        public long DeploymentRequestId { get; set; }
        public string Title { get; set; }
        public string ParticipantRoleString { get; set; }
        public List<string> PromptChoices { get; set; }
        public string StateString { get; set; }
        public DateTime RequestedTime { get; set; }
        public string RequestedUserId { get; set; }
        public DateTime? RespondedTime { get; set; }
        public string RespondedUserId { get; set; }
        public string Response { get; set; }
        public string ResponseReason { get; set; }
        public bool IsPromptUser { get; set; }
        public string Subscription_Id { get; set; }
        public SelbeLix.Operations.Common.RequestType? RequestType { get; set; }
    }

    /// <summary>
    /// The stored deployment template of a deployment request: its resources and their settings.
    /// </summary>
    public class DeploymentRequestTemplate
    {
        public List<DeploymentRequestTemplateResource> Resources { get; set; }

        public DeploymentRequestTemplate()
        {
            Resources = new List<DeploymentRequestTemplateResource>();
        }
    }

    /// <summary>
    /// One resource of a deployment request template.
    /// </summary>
    public class DeploymentRequestTemplateResource
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public DeploymentRequestTemplateProperties Properties { get; set; }

        public DeploymentRequestTemplateResource()
        {
            Properties = new DeploymentRequestTemplateProperties();
        }
    }

    /// <summary>
    /// The settings (name, type, value) of a deployment request template's resource.
    /// </summary>
    public class DeploymentRequestTemplateProperties
    {
        public List<ParamVal> Settings { get; set; }

        public DeploymentRequestTemplateProperties()
        {
            Settings = new List<ParamVal>();
        }
    }
}
