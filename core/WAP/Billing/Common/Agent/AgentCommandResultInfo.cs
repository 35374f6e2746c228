/*
 * Carries an agent's reported outcome for one command: computer, command id, success flag, result
 * text and completion time, all freely settable.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public class AgentCommandResultInfo : IAgentCommandResult
    {
        public string ComputerName { get; set; }

        public long CommandId { get; set; }

        public bool IsSucess { get; set; }

        public string Result { get; set; }

        public DateTime CompletedTime { get; set; }

        public AgentCommandResultInfo()
        {
        }
    }
}
