using System.IO;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Deployments
{
    /// <summary>
    /// The parameter definition a tenant fills for a service request's resource command.
    /// </summary>
    public class ServiceRequestTenantParamsOut
    {
        public int CommandId { get; set; }
        public int ConnectionId { get; set; }
        public string Description { get; set; }
        public ParamDef ParamDef { get; set; }
    }

    /// <summary>
    /// A file attached to a deployment request's form.
    /// </summary>
    public class DeploymentRequestAttachmentData
    {
        public string SubscriptionId { get; set; }
        public long? RequestFormId { get; set; }
        public long? AttachmentId { get; set; }
        public string Name { get; set; }
        public bool IsCreateMode { get; set; }
        public Stream StreamContent { get; set; }
    }

    /// <summary>
    /// The contents of a deployment request's attachment.
    /// </summary>
    public class DeploymentRequestAttachmentDataOut
    {
        public byte[] FileContents { get; set; }
    }

    /// <summary>
    /// A VM configuration as named by the API client.
    /// </summary>
    public class VMConfigOut : VMConfigDataInfo
    {
        public VMConfigOut()
        {
        }

        public VMConfigOut(IVMConfigData data) : base(data)
        {
        }
    }
}
