/*
 * Builds a new ParameterValues by copying the name, type and value of each entry from another
 * parameter collection, and adds an extension that hands a script run straight to
 * ScriptExecutionHelper with the same arguments.
 */
using System;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public static class OperationsExtensions
    {
        public static ParameterValues MapParamValues(SelbeLix.Operations.Common.ParamValues input)
        {
            var outputparamvalues = new ParameterValues();

            // An empty input gives an empty result, while a null input throws here when Values is
            // read.
            foreach (var paramval in input.Values)
            {
                outputparamvalues.Values.Add(new ParamVal()
                {
                    Name = paramval.Name,
                    Type = paramval.Type,
                    Value = paramval.Value
                });
            }

            return outputparamvalues;
        }

        /// <summary>
        /// Unless the caller says otherwise, the script runs in a 32-bit shell and settings,
        /// timeout and host context are passed on as null.
        /// </summary>
        public static ExecutionTaskResult ExecuteScriptOperation<T>(
            this IVConnectRepositoryFactory repositoryFactory,
            Script scriptCommand,
            IAdditionalConfigSettings additionalSettings = null,
            TimeSpan? timeout = null,
            PsHostContext psHostContext = null,
            bool isUse32BitShell = true) where T : ScriptResult, new()
        {
            return ScriptExecutionHelper.ExecuteScriptOperation<T>(repositoryFactory, scriptCommand,
                additionalSettings, timeout, psHostContext, isUse32BitShell);
        }
    }
}
