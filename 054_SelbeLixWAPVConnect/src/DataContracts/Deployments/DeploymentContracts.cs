using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Deployments
{
    public class VMConfigOut
    {
    }

    public class ServiceRequestTenantParamsOut
    {
    }

    public class DeploymentRequestAttachmentData
    {
    }

    public class DeploymentRequestAttachmentDataOut
    {
    }
}
