/*
 * Defines how agent commands run and are stored. An executor takes a command name and JSON
 * parameters and returns a result with a success flag. A provider picks an executor by a type
 * string, and the stored record carries the command's status and result.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    /// <summary>
    /// Aliases share values: Created, Queued and ENQUEUED are 0, and CompletedWithError, Failed and
    /// FAILED are 4. Turning such a value into a string may give any of the names that share it.
    /// </summary>
    public enum CommandStatusEnum
    {
        Created,
        Assigned,
        Cancelled,
        Executing,
        CompletedWithError,
        CompletedSuccess,
        Succeeded = CompletedSuccess,
        Failed = CompletedWithError,

        // Names the billing persistence and jobs use.
        Queued = Created,

        // Names the billing agent-command operation (BillingAgentCommandOp) uses.
        ENQUEUED = Queued,
        PICKEDUP = Assigned,
        INPROGRESS = Executing,
        FAILED = CompletedWithError
    }

    public interface IAgentCommand
    {
        IAgentCommandResult Execute(string commandName, string parametersJson);
    }

    public interface IAgentCommandData
    {
                long Id { get; set; }
        string Name { get; set; }
        string ParametersJson { get; set; }
        string Type { get; set; }
        string AgentComputerName { get; set; }
        CommandStatusEnum Status { get; set; }
        string Result { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime CompletedTime { get; set; }
    }

    /// <summary>
    /// It has no access modifier, so it is internal to its assembly.
    /// </summary>
    interface IAgentCommandProvider {
        IAgentCommand GetCommand(string type);
    }

    public interface IAgentCommandResult
    {
        bool IsSucess { get; set; }
        string Result { get; set; }
        DateTime CompletedTime { get; set; }
    } 
}
