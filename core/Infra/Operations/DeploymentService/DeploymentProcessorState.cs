/*
 * Tracks the time of the last heartbeat and a stopped flag for a deployment processor; each value
 * changes only through its own method, and nothing here ever clears the flag once it is set.
 */
namespace SelbeLix.Infra.Operations.DeploymentService
{
    using System;

    /// <summary>
    /// Maintains state of DeploymentProcessor's execution
    /// </summary>
    internal class DeploymentProcessorState
    {
        public DateTime LastHeartBeatTime { get; private set; }
        public bool IsDeploymentStopped { get; private set; }

        public void UpdateHeartBeat() { LastHeartBeatTime = DateTime.UtcNow; }
        public void DeploymentIsStopped() { IsDeploymentStopped = true; }

    }
}
