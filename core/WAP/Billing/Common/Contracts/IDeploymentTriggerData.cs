/*
 * Links an event id to a deployment id and records who created the link and when.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region DeploymentTrigger Interface

    public interface IDeploymentTriggerData
    {
        long Id { get; set; }
        long EventId { get; set; }
        long DeploymentId { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedTime { get; set; }
    }
    #endregion
}
