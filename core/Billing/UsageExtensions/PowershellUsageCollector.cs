/*
 * Collects usage records by running a PowerShell script from disk through a PowerShell instance
 * created without a runspace, so each call runs in its own. GetRecordsAsync re-reads the script,
 * adds it with the input as inputParam, and passes the output and the instance to GetResult. The
 * runspace-based advanced collector also calls GetResult.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Threading.Tasks;
using SelbeLix.Billing.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.Billing.UsageExtensions
{
    public class PowershellUsageCollector : IUsageCollector
    {
        public CollectorDetails Details { get; private set; }

        private string For { get; set; }
        private int RequestBatchSize { get; set; }
        private string ScriptPath { get; set; }
        private string Script { get; set; }

        public void Initialize(IDictionary<string, string> initSettings, ILog logger)
        {
            For = initSettings["For"];
            RequestBatchSize = int.Parse(initSettings["RequestBatchSize"]);
            ScriptPath = initSettings["ScriptPath"];

            //Read the script in the beginning to check for existence of file and read rights. No need to catch exceptions. Those will be returned to the caller.
            Utils.ReadFileContents(ScriptPath);

            Details = new CollectorDetails
            {
                CollectionFor = For,
                RequestBatchSize = RequestBatchSize
            };
        }

        public Task<UsageCollectionResult> GetRecordsAsync(UsageCollectionInput input)
        {
            Script = Utils.ReadFileContents(ScriptPath);
            using (PowerShell ps = PowerShell.Create())
            {
                // Passing false runs the script without local scope, so it runs in the runspace's
                // current scope.
                ps.AddScript(Script, false);

                ps.AddParameter("inputParam", input);
                UsageCollectionResult result = GetResult(ps.Invoke(), ps);
                return Task.FromResult(result);
            }
        }

        /// <summary>
        /// Checks run in order: null or empty output fails, then any record in the error stream
        /// fails the call with one message per record, and otherwise the first output object's
        /// string form is deserialized as JSON. ReadAll empties the error stream, so a second call
        /// on the same instance sees no errors.
        /// </summary>
        public static UsageCollectionResult GetResult(Collection<PSObject> scriptResult, PowerShell ps)
        {
            UsageCollectionResult result;
            if (scriptResult == null ||scriptResult.Count == 0)
            {
                result = new UsageCollectionResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string> { "Powershell script returned null or empty result" }
                };
                return result;
            }

            Collection<ErrorRecord> errorRecords = ps.Streams.Error.ReadAll();
            if (errorRecords.Count > 0)
            {
                result = new UsageCollectionResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string> { "Powershell script encountered some errors" }
                };

                foreach (ErrorRecord error in errorRecords)
                {
                    result.ErrorMessages.Add(error.ToString());
                }

                return result;
            }
            result = JsonConvert.DeserializeObject<UsageCollectionResult>(scriptResult[0].ToString());
            return result;
        }

        public void Dispose() {}
    }
}
