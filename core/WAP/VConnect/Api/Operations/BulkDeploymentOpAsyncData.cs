/*
 * Holds the deployment status records linked to a bulk deployment operation. The list is created
 * empty in the constructor, so a caller can add to it straight away; the setter can still replace
 * it with any list, null included.
 */
using System.Collections.Generic;
using SelbeLix.Operations.Common; 
using SelbeLix.WAP.VConnect.VMWare.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Common;

namespace SelbeLix.WAP.VConnect.Api.Operations
{ 
    public class BulkDeploymentOpAsyncData
    {
        public BulkDeploymentOpAsyncData()
        {
            LinkedDeploymentInfos = new List<DeploymentStatusInfo>();
        }

        private List<DeploymentStatusInfo> _linkedDeploymentInfos;
        public List<DeploymentStatusInfo> LinkedDeploymentInfos
        {
            get
            {
                return _linkedDeploymentInfos;
            }
            set
            {
                _linkedDeploymentInfos = value;
            }
        }
    }
}
