/*
 * Runs PowerShell script text against a script server, either on a runspace fetched from
 * ServerInfo for a single call or on the server's shared runspace pool, as chosen by
 * ServerInfo.IsUseRunspacePool. RunScript and RunScripts join the text, optionally log it, and
 * hand it to the private RunScript overload, which builds a PowerShell pipeline, binds arguments
 * as variables, wires up cancellation and returns the output. RunScripts retries attempts that
 * fail with one of three transport or runspace-state exception types, waiting two seconds between
 * tries. The PsHostContext held by the client goes to every runspace request and every invocation,
 * so it should be set before Init or any run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Serialization;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.Extensions;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.Common.Utility;
using System.Management;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Client that runs PowerShell scripts on a script server
    /// </summary>
    internal class ScriptClient: IScriptClient
   {
        /// <summary>
        /// The end marker for script argument section
        /// </summary>
        public const string EndOfArgsLine = "<# End Of Arguments #>";
        /// <summary>
        /// Set once from Utils.IsLogScript when the type is initialized, so that value governs
        /// script logging for the rest of the process.
        /// </summary>
        private static readonly bool IsLog;
        private SelbeLix.WAP.Common.PowerShell.ScriptServerInfo serverInfo;
        private ExecutionInfo executionInfo;
        private SelbeLix.WAP.Common.PowerShell.PsHost.PsHostContext psHostContext;

        /// <summary>
        /// Script client
        /// </summary>
        static ScriptClient()
        {
            IsLog = Utils.IsLogScript;
        }

        /// <summary>
        /// Script client
        /// </summary>
        /// <param name="serverInfo">Script server info</param>
        /// <param name="executionInfo">Execution info</param>
        /// <param name="psHostContext">Pshost context</param>
        internal ScriptClient(SelbeLix.WAP.Common.PowerShell.ScriptServerInfo serverInfo, ExecutionInfo executionInfo, SelbeLix.WAP.Common.PowerShell.PsHost.PsHostContext psHostContext)
        {
            this.ServerInfo = serverInfo;
            this.ExecutionInfo = executionInfo;
            this.CurrentPsHostContext = psHostContext;
        }

        /// <summary>
        /// Script server info
        /// </summary>
        public SelbeLix.WAP.Common.PowerShell.ScriptServerInfo ServerInfo
        {
            get { return this.serverInfo; }
            set { this.serverInfo = value; }
        }

        /// <summary>
        /// Execution info
        /// </summary>
        public ExecutionInfo ExecutionInfo
        {
            get { return this.executionInfo; }
            set { this.executionInfo = value; }
        }

        /// <summary>
        /// Current ps host context
        /// </summary>
        public SelbeLix.WAP.Common.PowerShell.PsHost.PsHostContext CurrentPsHostContext
        {
            get { return this.psHostContext; }
            set { this.psHostContext = value; }
        }

        /// <summary>
        /// Initialize the script server
        /// </summary>
        public void Init()
        {
            // Without ServerInfo nothing is initialized, and RunScripts then makes no real attempt
            // either.
            if (ServerInfo != null)
            {
                ServerInfo.Init(CurrentPsHostContext);
            }
        }

        /// <summary>
        /// Run script
        /// </summary>
        /// <param name="script">Script text</param>
        /// <param name="scriptFile">Script file</param>
        /// <param name="cancelSource">Cancellation source</param>
        /// <param name="scriptParams">Script parameters</param>
        /// <returns>Script output</returns>
        public Collection<PSObject> RunScript(string script,string scriptFile, CancellationTokenSource cancelSource = null, Dictionary<string, object> scriptParams = null)
        {
            // Wraps the single text so that both entry points share the retry and logging logic in
            // RunScripts.
            var scriptTexts=new List<string>{script};
            return this.RunScripts(scriptTexts,scriptFile, cancelSource, scriptParams);
        }

        /// <summary>
        /// Run scripts
        /// </summary>
        /// <param name="scriptText">Script texts</param>
        /// <param name="scriptFile">Script file</param>
        /// <param name="cancelSource">Cancellation source</param>
        /// <param name="scriptParams">Script parameters</param>
        public Collection<PSObject> RunScripts(List<string> scriptText,string scriptFile, CancellationTokenSource cancelSource = null, Dictionary<string, object> scriptParams = null)
        {
            string script;
            // The id tags every log entry of this call, so the logged script text can be matched
            // with any later error.
            var guid = Guid.NewGuid().ToString();
            // Several texts run as one script, joined with CRLF.
            script = string.Join("\r\n", scriptText);
            var executeCount = 0;
            Exception lastException=null;
            // Counts attempts 0 through 3, so there are at most four. For example, three transport
            // failures in a row followed by a fourth failure of any kind end in a wrapped
            // exception after six seconds of sleeping.
            while (executeCount<=3)
            {
                try
                {
                    if (IsLog)
                    {
                        var parmsTextMessage = script;
                        // When the argument end marker is present, only the text before its first
                        // occurrence is logged, not the rest of the script.
                        if (script.Contains(ScriptClient.EndOfArgsLine))
                        {
                            parmsTextMessage = script.Split(new string[] {ScriptClient.EndOfArgsLine},StringSplitOptions.None)[0];
                        }
                        EventLogLogger.LogInfo(string.Format("Script Execution[{0}] \r\n{1}",guid, parmsTextMessage));
                    }
                    if (ServerInfo != null)
                    {
                        if (!ServerInfo.IsUseRunspacePool)
                        {
                            // A runspace obtained here serves this call only and is disposed in
                            // the finally below, whatever the outcome.
                            var runspace = ServerInfo.GetRunspace(this.ExecutionInfo, this.CurrentPsHostContext);

                            // Exceptions in this branch are logged and rethrown to the catch below,
                            // as on the pool path; a missing runspace is logged and returns null.
                            try
                            {
                                // A missing runspace is not retried: the caller gets null instead
                                // of a collection.
                                if (runspace == null)
                                {
                                    EventLogLogger.LogError(string.Format(Resources.ScriptClient_Error_UnableToRetrieveRunspac, guid));
                                    return null;
                                }
                                return this.RunScript(script, scriptParams, runspace, null, cancelSource, CurrentPsHostContext);
                            }
                            catch (Exception ex)
                            {
                                EventLogLogger.LogError(string.Format(Resources.ScriptClient_Error_UnableToRetrieveRunspaceWithDetail, guid, ex.Message));
                                // Rethrowing hands the exception to the outer catch, where
                                // transport errors can still be retried.
                                throw;
                            }
                            finally
                            {
                                if (runspace != null)
                                {
                                    runspace.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // Get waits while the pool is being created or rebuilt, and creates it
                            // on first use.
                            var runspacePool = this.ServerInfo.ScriptServerRunspacePool.Get(CurrentPsHostContext);
                            return this.RunScript(script, scriptParams, null, runspacePool, cancelSource, CurrentPsHostContext);
                        }
                    }
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    // Only transport or runspace-state errors from the first three attempts are
                    // retried. Any other error, or any error on the fourth attempt, is logged and
                    // rethrown wrapped, with the call id and the full exception text in the
                    // message.
                    if (IsTransportException(ex) && executeCount < 3)
                    {
                        Thread.Sleep(2000);
                        continue;
                    }
                    var message = string.Format(Resources.ScriptClient_Error_UnableToRetrieveRunspaceWithDetail, guid, ex);
                    EventLogLogger.LogError(message);
                    throw new Exception(message, ex);
                }
                finally
                {
                    // Also runs on the continue path, so each retry counts as an attempt.
                    executeCount++;
                }
            }
            // If ServerInfo is null, each attempt falls through without returning, the loop ends,
            // and with no recorded exception an empty collection is returned.
            if (lastException != null)
            {
                throw lastException;
            }
            else
            {
                return new Collection<PSObject>();
            }

        }

        /// <summary>
        /// Compares exact runtime types, so subclasses of these three types do not match. Only the
        /// exception and its immediate InnerException are examined, not deeper nesting.
        /// ObjectDisposedException is included, so using a disposed runspace or pool also counts as
        /// retryable.
        /// </summary>
        private static bool IsTransportException(Exception ex)
        {
            return ex.GetType() == typeof(System.Management.Automation.Remoting.PSRemotingTransportException) || ex.GetType() == typeof(System.Management.Automation.Runspaces.InvalidRunspacePoolStateException) || ex.GetType() == typeof(System.ObjectDisposedException)
                   || (ex.InnerException != null && (ex.InnerException.GetType() == typeof(System.Management.Automation.Remoting.PSRemotingTransportException) || ex.InnerException.GetType() == typeof(System.Management.Automation.Runspaces.InvalidRunspacePoolStateException) || ex.InnerException.GetType() == typeof(System.ObjectDisposedException)));
        }

        /// <summary>
        /// Run script text
        /// </summary>
        /// <param name="scriptText">Script text</param>
        /// <param name="arguments">Script arguments</param>
        /// <param name="runspace">Runspace</param>
        /// <param name="runspacePool">Runspace pool</param>
        /// <param name="cancelSource">Cancellation source</param>
        /// <param name="psHostContext">Pshost context</param>
        /// <returns>Script output</returns>
        private Collection<PSObject> RunScript(string scriptText, Dictionary<string, object> arguments, Runspace runspace, RunspacePool runspacePool, CancellationTokenSource cancelSource = null, PsHostContext psHostContext = null)
        {
            Collection<PSObject> results;
            using (var item = System.Management.Automation.PowerShell.Create())
            {
                // A dedicated runspace takes precedence over the pool when both are given; with
                // neither, the call fails before any script is added.
                if (runspace != null)
                {
                    item.Runspace = runspace;
                }
                else if (runspacePool != null)
                {
                    item.RunspacePool = runspacePool;
                }
                else
                {
                    throw new ApplicationException(Resources.ScriptClient_RunScript_InvalidArgument);
                }

                if (psHostContext != null)
                {
                    // Errors written during the run reach the host context as they arrive.
                    item.Streams.Error.DataAdded += psHostContext.ErrorDataAdded;
                }
                if (arguments != null)
                {
                    foreach (var para in arguments)
                    {
                        // Null values are skipped, as are values whose string form
                        // Utils.IsSensitiveInformationKey flags, so those names stay unset unless
                        // the script defines them. Each kept pair becomes a set-variable command,
                        // with the key as the variable name, added ahead of the script text.
                        if (para.Value != null && !Utils.IsSensitiveInformationKey(para.Value.ToString()))
                        {
                            item.AddCommand("set-variable");
                            item.AddParameter("Name", para.Key);
                            item.AddParameter("Value", para.Value);
                        }
                    }
                }
                // With no host context the script runs in local scope, since the null-coalescing
                // default is true.
                item.Commands.AddScript(scriptText, psHostContext?.IsRunInLocalScope ?? true);
                if (cancelSource != null)
                {
                    // Cancelling the source asks this PowerShell instance to stop through
                    // BeginStop; the instance is passed as the callback state.
                    cancelSource.Token.Register(o => { (o as System.Management.Automation.PowerShell).BeginStop(null, null); }, item);
                }

                Collection<PSObject> psObjectCollection;

                // When the context supplies an output collection, output is streamed into it, and
                // the returned collection is built over that same collection, so it holds whatever
                // the context's collection holds after the run.
                if (psHostContext?.OutputCollection != null)
                {
                    item.Invoke(null, psHostContext?.OutputCollection);
                    psObjectCollection = new Collection<PSObject>(psHostContext?.OutputCollection);
                }
                else
                {
                    psObjectCollection = new Collection<PSObject>(item.Invoke().ToList());
                }

                // Streams are handed to the context before the using block disposes the PowerShell
                // instance.
                psHostContext?.AddPSDataStream(item.Streams);
                results = psObjectCollection;
            }
            return results;
        }
    }
}
