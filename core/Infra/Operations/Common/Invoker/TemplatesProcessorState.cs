/*
 * Holds the stop flag and last heartbeat time shared by a TemplateProcessor and its
 * OperationProcessor; nothing here clears the flag once set.
 */
using System;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    public class TemplatesProcessorState
    {
        public DateTime LastHeartBeatTime { get; set; }
        public bool IsStopped { get; set; }

        public void UpdateHeartBeat()
        {
            LastHeartBeatTime = DateTime.UtcNow;
        }

        public void StopProcessing()
        {
            IsStopped = true;
        }
    }
}
