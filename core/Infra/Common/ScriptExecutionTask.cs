using System.Configuration;
using SelbeLix.Infra.Common.PowerShell;

namespace SelbeLix.Infra.Common
{
    public abstract class ScriptExecutionTask : ExecutionTask
    {
        /// <summary>
        /// Runs once per AppDomain before first use. A missing or unparsable setting leaves the
        /// flag false.
        /// </summary>
        static ScriptExecutionTask()
        {
            try
            {
                // Errors reading the configuration are ignored so that unknown
                // environments like VM roles startup do not fail
                var value = ConfigurationManager.AppSettings["IsNotThrowOnPowerShellErrors"];
                // TryParse writes false on failure, so null or text like "yes" means false.
                bool.TryParse(value, out _isNotThrowOnPowerShellErrors);
            }
            catch { }
        }

        public ScriptServerInfoBase ServerInfo { get; set; }

        /// <summary>
        /// Every public constructor chains here, so the main command is always assigned first.
        /// </summary>
        private ScriptExecutionTask(Script operationCommand)
        {
            OnOperationCommand = operationCommand;
        }

        public ScriptExecutionTask(Script operationCommand, ScriptServerInfoBase scriptServerInfo)
            : this(operationCommand)
        {
            ServerInfo = scriptServerInfo;
        }

        /// <summary>
        /// The before, success and error scripts are stored as given, with no check for null.
        /// </summary>
        public ScriptExecutionTask(Script operationCommand, Script beforeCommand, Script successCommand, Script errorCommand,
            ScriptServerInfoBase scriptServerInfo)
            : this(operationCommand, scriptServerInfo)
        {
            BeforeCommand = beforeCommand;
            SuccessCommand = successCommand;
            ErrorCommand = errorCommand;
        }

        private static bool _isNotThrowOnPowerShellErrors;
        /// <summary>
        /// Read-only and fixed by the static constructor from the IsNotThrowOnPowerShellErrors app
        /// setting.
        /// </summary>
        public static bool IsNotThrowOnPowerShellErrors
        {
            get
            {
                return _isNotThrowOnPowerShellErrors;
            }
        }

        /// <summary>
        /// Script to execute before the main command
        /// </summary>
        public Script BeforeCommand { get; set; }

        /// <summary>
        /// Main command to execute
        /// </summary>
        public Script OnOperationCommand { get; set; }

        /// <summary>
        /// Script to execute on success
        /// </summary>
        public Script SuccessCommand { get; set; }

        /// <summary>
        /// Script to execute on error
        /// </summary>		
        public Script ErrorCommand { get; set; }

        /// <summary>
        /// Creates a task for the script, queues it and waits for its completion.
        /// </summary>
        /// <param name="serverInfo">Server to run the script on.</param>
        /// <param name="command">Script to execute.</param>
        /// <returns>The result of the task.</returns>
        public static ExecutionTaskResult QueueAndWaitForCompletion(ScriptServerInfoBase serverInfo, Script command)
        {
            // Each call builds a new task with no before, success or error scripts, and blocks
            // until it completes.
            var task = new ScriptExecutionTask<ScriptResult>(command, serverInfo);
            return task.QueueAndWaitForCompletion();
        }

        /// <summary>
        /// Creates a task for the commands, queues it and waits for its completion.
        /// </summary>
        /// <param name="serverInfo">Server to run the commands on.</param>
        /// <param name="commands">Commands to execute.</param>
        /// <returns>The result of the task.</returns>
        public static ExecutionTaskResult QueueAndWaitForCompletion(ScriptServerInfoBase serverInfo, params string[] commands)
        {
            // By default the commands are Plain text ("TextScript")
            var task = new ScriptExecutionTask<ScriptResult>(new TextScript(commands), serverInfo); 
            // All strings go into one TextScript, so they run as a single script in the order
            // given.
            return task.QueueAndWaitForCompletion();
        }
    }
}
