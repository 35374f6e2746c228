using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// A service request's stored template: operations on a platform connection whose first step
    /// names the command and the connection in its parameters, and the values the user gave the
    /// command.
    /// </summary>
    public class BaseConnectionOperationTemplate : OperationTemplate
    {
        public const string CommandId = "CommandId";
        public const string ConnectionId = "ConnectionId";

        public ParameterValues CommandParams { get; set; }
    }
}
