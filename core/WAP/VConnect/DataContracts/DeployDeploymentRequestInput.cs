/*
 * Names the resource template and the deployment request to deploy, with the parameter values to
 * apply to that template.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class DeployDeploymentRequestInput
    {
        public long ResourceTemplateId { get; set; }
        public long DeploymentRequestId { get; set; }

        public ParameterValues TemplateParamValues { get; set; }
    }
}
