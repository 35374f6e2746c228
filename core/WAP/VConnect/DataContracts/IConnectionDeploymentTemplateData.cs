using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IConnectionDeploymentTemplateData
    {
        long Id { get; set; }
        string ConnectionType { get; set; }
        int ConnectionId { get; set; }
        DeploymentTemplateTypeEnum DeploymentTemplateType { get; set; }
        int OperationTemplateId { get; set; }
    }
}
