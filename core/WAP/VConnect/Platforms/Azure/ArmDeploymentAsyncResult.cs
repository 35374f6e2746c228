/*
 * Holds four settable values describing one deployment and its status, with no logic or
 * validation.
 */
using System;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    public class ArmDeploymentAsyncResult
    {
        public string DeploymentName { get; set; }
        public string DeploymentId { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string ProvisioningState { get; set; }
    }

}
