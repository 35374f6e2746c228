using System.Management.Automation;
using System.Configuration;
using System.Management.Automation.Host;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography.X509Certificates;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.Extensions;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.Common.Utility;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Script execution task
    /// </summary>
    public abstract class ScriptExecutionTask : ExecutionTask
    {
        private PsHostContext psHostContext;
        private ScriptServerInfo serverInfo;
        private static bool isNotThrowOnPowerShellErrors;
        private Script beforeCommand;
        private Script onOperationCommand;
        private Script successCommand;
        private Script errorCommand;

        static ScriptExecutionTask()
        {
            try
            {
                // A missing or invalid setting leaves the flag false, so PowerShell errors are
                // thrown by default.
                bool.TryParse(ConfigurationManager.AppSettings[Constants.ConfigKey_IsNotThrowOnPowerShellErrors],
                    out isNotThrowOnPowerShellErrors);
            }
            catch { }
        }

        /// <summary>
        /// Script execution task
        /// </summary>
        /// <param name="operationCommand"></param>
        private ScriptExecutionTask(Script operationCommand)
        {
            this.OnOperationCommand = operationCommand;
        }

        /// <summary>
        /// Script execution task
        /// </summary>
        /// <param name="operationCommand"></param>
        /// <param name="scriptServerInfo"></param>
        /// <param name="psHostContext"></param>
        public ScriptExecutionTask(
            Script operationCommand
            , ScriptServerInfo scriptServerInfo
            , PsHostContext psHostContext):this(operationCommand)
        {
            this.ServerInfo = scriptServerInfo;
            this.CurrentPsHostContext = psHostContext;

            // With SSL, port 5985 or an unset port becomes 5986; any other explicit port is kept.
            // Note this changes the shared ServerInfo in place.
            if (ServerInfo.IsUseSsl)
            {
                if (ServerInfo.RemotePort == 5985 || ServerInfo.RemotePort <=0)
                {
                    ServerInfo.RemotePort = 5986;                    
                }
            }
            // Without SSL only an unset port, zero or negative, becomes 5985.
            if (!ServerInfo.IsUseSsl && ServerInfo.RemotePort <=0)
            {
                ServerInfo.RemotePort = 5985;
            }
        }

        /// <summary>
        /// Script execution task
        /// </summary>
        /// <param name="operationCommand"></param>
        /// <param name="beforeCommand"></param>
        /// <param name="successCommand"></param>
        /// <param name="errorCommand"></param>
        /// <param name="scriptServerInfo"></param>
        /// <param name="psHostContext"></param>
        public ScriptExecutionTask(
            Script operationCommand
            ,Script beforeCommand
            , Script successCommand
            , Script errorCommand
            , ScriptServerInfo scriptServerInfo
            , PsHostContext psHostContext=null)
            : this(operationCommand, scriptServerInfo, psHostContext)
        {
            this.BeforeCommand = beforeCommand;
            this.SuccessCommand = successCommand;
            this.ErrorCommand = errorCommand;
        }

        /// <summary>
        /// Current ps host context
        /// </summary>
        public PsHostContext CurrentPsHostContext
        {
            get { return psHostContext; }
            set { psHostContext = value; }
        }

        /// <summary>
        /// ScriptServerInfo
        /// </summary>
        public ScriptServerInfo ServerInfo
        {
            get { return serverInfo; }
            set { serverInfo = value; }
        }

        /// <summary>
        /// Gets if we do not throw if PowerShell error stream has errors
        /// </summary>
        public static bool IsNotThrowOnPowerShellErrors
        {
            get { return isNotThrowOnPowerShellErrors; }
        }

        /// <summary>
        /// Script to be invoked before the actual script
        /// </summary>
        public Script BeforeCommand
        {
            get { return this.beforeCommand; }
            set { this.beforeCommand = value; }
        }

        /// <summary>
        /// Script to be invoked during the execution of the script
        /// </summary>
        public Script OnOperationCommand
        {
            get { return this.onOperationCommand; }
            set { this.onOperationCommand = value; }
        }

        /// <summary>
        /// Script to be executed upon completion of the script if it meets the expected criteria
        /// </summary>
        public Script SuccessCommand
        {
            get { return this.successCommand; }
            set { this.successCommand = value; }

        }

        /// <summary>
        /// Script to be executed if the script integration meets an error
        /// </summary>
        public Script ErrorCommand
        {
            get { return this.errorCommand; }
            set { this.errorCommand = value; }

        }

        /// <summary>
        /// Queues the and wait for completion.
        /// </summary>
        /// <param name="serverInfo">The server information.</param>
        /// <param name="command">The command.</param>
        /// <returns>
        /// Execution Result
        /// </returns>
        public static ExecutionTaskResult QueueAndWaitForCompletion(
            ScriptServerInfo serverInfo,
            Script command)
        {
            // Runs with no host context.
            var task = new ScriptExecutionTask<ScriptResult>(command, serverInfo, null);
            return task.QueueAndWaitForCompletion();
        }

        /// <summary>
        /// Queues the and wait for completion.
        /// </summary>
        /// <param name="serverInfo">The server information.</param>
        /// <param name="commands">The commands.</param>
        /// <returns>
        /// Execution task result
        /// </returns>
        public static ExecutionTaskResult QueueAndWaitForCompletion(
            ScriptServerInfo serverInfo,
            params string[] commands)
        {
            var task = new ScriptExecutionTask<ScriptResult>(new TextScript(commands), serverInfo, null);
            return task.QueueAndWaitForCompletion();
        }

    }
}
