/*
 * Runs a named script as an operation, both when first executed and when polled for an async
 * result, and reports the outcome as an OperationResult. The constructor reads the script name and
 * optional JSON credentials from the input parameters. Execute and GetAsyncResult share one
 * wrapper that opens a repository and turns any exception into an error result. The inner method
 * resolves the optional platform connection, builds PSCredential objects, strips
 * PlatformConnectionId from the script parameters, runs the script and maps its JSON result to
 * success, wait or error.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class ExecuteScriptOp : VConnectOperation
    {
        /// <summary>
        /// -1 ms is the same value as Timeout.InfiniteTimeSpan, so no finite limit is passed to the
        /// script run.
        /// </summary>
        protected static TimeSpan scriptTimeout = TimeSpan.FromMilliseconds(-1); //we doing async ops

        public string OpDescription
        {
            get { return "Execute Script " + ScriptFileName; }
        }

        public int? PlatformConnectionId { get; set; }

        protected string ScriptFileName { get; set; }

        protected Dictionary<string, PsCredentialSettings> Credentials { get; set; }

        public ExecuteScriptOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            ScriptFileName = GetParam("ScriptFileName");
            var credStr = GetParam("Credentials");
            // With no Credentials parameter an empty dictionary is used, so the credential loop
            // later runs zero times instead of failing on null.
            if (credStr != null)
            {
                Credentials = JsonConvert.DeserializeObject<Dictionary<string, PsCredentialSettings>>(credStr);
            }
            else
            {
                Credentials = new Dictionary<string, PsCredentialSettings>();
            }
        }

        public override OperationResult Execute()
        {
            return this.ExecuteScript(false);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            return this.ExecuteScript(true, asyncState);
        }

        private OperationResult ExecuteScript(bool isGetAsyncResult, string asyncState = null)
        {
            // The repository is disposed after every call, including on the error path, and
            // asyncState is passed into the error result so a failed poll still carries it.
            using (var repo = this.RepositoryFactory.Create())
            {
                try
                {
                    return this.ExecuteScript(repo, isGetAsyncResult, asyncState);
                }
                catch (Exception ex)
                {
                    return OperationResult.GetCompletedWithError("Failed to execute script: " + ex.Message, ex.ToString(), asyncState);
                }
            }
        }

        private OperationResult ExecuteScript(IVConnectOpsProviderRepository repo, bool isGetAsyncResult, string asyncState)
        {
            IConnectionData connectionData = null;
            if (PlatformConnectionId.HasValue)
            {
                connectionData = repo.GetPlatformConnection(PlatformConnectionId.Value);
            }
            
            var parameters = this.GetInputParamValues();

            // Keys are matched ignoring case, so two credentials named "Admin" and "admin" make
            // Add throw, and the wrapper returns that as "Failed to execute script".
            Dictionary<string, object> credDict = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var kv in this.Credentials)
            {
                var credData = kv.Value;
                var pass = new SecureString();
                // A null or empty password gives an empty SecureString rather than skipping the
                // credential.
                if (!String.IsNullOrEmpty(credData.Password))
                {
                    credData.Password.ToCharArray().ToList().ForEach(pass.AppendChar);
                }
                var cred = new PSCredential(credData.UserName, pass);
                credDict.Add(kv.Key, cred);
            }

            // The connection id is removed so it is not passed to the script as an ordinary
            // parameter; the name match is case-sensitive and only the first match is removed.
            var pc = parameters.Values.FirstOrDefault(x => x.Name.Equals("PlatformConnectionId"));
            if (pc != null)
            {
                parameters.Values.Remove(pc);
            }
            var script = new ConnectionScriptCommand(null, connectionData, parameters, ScriptFileName, repo.GetAdditionalSettings().ScriptsFolder, null, credDict, isGetAsyncResult, asyncState)
            {
                IsSkipIfFileNotExist = false
            };

            script.GetProcessedScript();

            var result = OperationsExtensions.ExecuteScriptOperation<JsonStringResult>((IVConnectRepositoryFactory)this.RepositoryFactory, script, repo.GetAdditionalSettings(), scriptTimeout);

            // For script "a.ps1" with a null message the error reads: Script "a.ps1" failed:
            // (nothing after the colon).
            if (!result.IsSuccess)
            {
                var msg = result.Message ?? "";
                msg = $"Script \"{ScriptFileName}\" failed: {msg}";
                return OperationResult.GetCompletedWithError(msg, result.Exception);
            }

            var scrRes = result.GetResult<JsonStringResult>();
            // A waiting result makes the caller poll again through GetAsyncResult, which reruns
            // this method with isGetAsyncResult true.
            if (scrRes.IsWaitingForAsyncCompletion)
            {
                return OperationResult.GetWaitForAsyc(scrRes.Message, scrRes.Details); //wait the script to inform us
            }

            // The script's Details JSON becomes the operation's result parameters.
            JsonParameters res = new JsonParameters(scrRes.Details);

            return OperationResult.GetSuccessWithResult($"Completed {OpDescription}, output: {result.Message}", res);
        }
    }
}
