/*
 * Wraps a PowerShell script in a ScriptExecutionTask<T>, applies an optional timeout and returns
 * the result of QueueAndWaitForCompletion. ExecuteScriptOperation gets its server info from a
 * PowerCLI lookup through the repository factory. ExecuteSimpleScriptOperation passes server info
 * whose three values are all null.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Common
{
    public class ScriptExecutionHelper
    {
        public ScriptExecutionHelper()
        {
        }

        public static WAP.Common.ExecutionTaskResult ExecuteScriptOperation<T>(IVConnectRepositoryFactory repositoryFactory, WAP.Common.PowerShell.Script scriptCommand, IAdditionalConfigSettings additionalSettings = null,
            TimeSpan? timeout = null, PsHostContext psHostContext = null, bool isUse32BitShell = true) where T : ScriptResult, new()
        {
            // The additional settings may be null. The 32-bit shell flag defaults to true and is
            // passed on to pick the server info.
            var serverInfo = ServerInfoFactory.GetInstance(repositoryFactory).GetVSpherePowerCLIServerInfo(additionalSettings, isUse32BitShell);

            var scriptExecutionTask = new ScriptExecutionTask<T>(scriptCommand, serverInfo, psHostContext);
            // A null timeout leaves the task's own OperationTimeout unchanged.
            if (timeout != null) scriptExecutionTask.OperationTimeout = timeout.Value;
            return scriptExecutionTask.QueueAndWaitForCompletion();
        }

        public static WAP.Common.ExecutionTaskResult ExecuteSimpleScriptOperation<T>(WAP.Common.PowerShell.Script scriptCommand, TimeSpan? timeout = null, PsHostContext psHostContext = null) where T : ScriptResult, new()
        {
            // All three server values are null here, unlike ExecuteScriptOperation, which resolves
            // them through the factory.
            var serverInfo = new ScriptServerInfo(null, null, null);
            var scriptExecutionTask = new ScriptExecutionTask<T>(scriptCommand, serverInfo, psHostContext);

            if (timeout != null) scriptExecutionTask.OperationTimeout = timeout.Value;

            return scriptExecutionTask.QueueAndWaitForCompletion();
        }
    }
}
