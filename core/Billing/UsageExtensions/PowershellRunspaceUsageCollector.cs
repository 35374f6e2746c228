/*
 * Collects usage records by running a PowerShell script from disk in a fresh runspace on every
 * call, so no runspace state carries over between calls. Initialize reads the settings and checks
 * that the script file can be read. GetRecordsAsync re-reads the script, runs it in a pipeline
 * with the input as inputParam, and converts the output through GetResult, which the other
 * collectors' parsing mirrors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using SelbeLix.Billing.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.Billing.UsageExtensions
{
	public class PowershellRunspaceUsageCollector : IUsageCollector
	{
		public CollectorDetails Details { get; private set; }

		private string For { get; set; }
		private int RequestBatchSize { get; set; }
		private string ScriptPath { get; set; }
		private string Script { get; set; }

		/// <summary>
		/// For, RequestBatchSize and ScriptPath are required, and RequestBatchSize must parse as an
		/// int; the logger is not used.
		/// </summary>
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
		    // The script is read on every call, so changes to the file apply on the next
		    // collection.
		    Script = Utils.ReadFileContents(ScriptPath);
			using (Runspace runspace = RunspaceFactory.CreateRunspace())
			{
				runspace.Open();

                //https://msdn.microsoft.com/en-us/library/system.management.automation.pipeline(v=vs.85).aspx
				using (Pipeline pipe = runspace.CreatePipeline())
				{
                    // The true flag makes the text run as a script instead of being looked up as a
                    // command name.
                    Command pcommand = new Command(Script, true);
					pcommand.Parameters.Add(new CommandParameter("inputParam", input));
					pipe.Commands.Add(pcommand);
					var scriptResult = pipe.Invoke();
					
                    // The result is built before the runspace is closed; the using blocks then
                    // dispose both the pipeline and the runspace.
                    UsageCollectionResult result = GetResult(scriptResult, pipe);
					runspace.Close();

					return Task.FromResult(result);
				}
			}
		}

        /// <summary>
        /// Null or empty output wins over errors, so a script that writes only errors is reported
        /// as empty. Otherwise any errors produce a failed result that lists each error record, and
        /// a clean run deserializes only the first output object's string, so a second object is
        /// ignored.
        /// </summary>
        public static UsageCollectionResult GetResult(Collection<PSObject> scriptResult, Pipeline pipeline)
        {
            UsageCollectionResult result;
            if (scriptResult == null || scriptResult.Count == 0)
            {
                result = new UsageCollectionResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string> { "Powershell script returned null or empty result" }
                };
                
                return result;
            }
            if (pipeline.HadErrors)
            {
                result = new UsageCollectionResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string> { "Powershell script encountered some errors" }
                };

                foreach (object error in pipeline.Error.ReadToEnd())
                {
                    result.ErrorMessages.Add(error.ToString());
                }

                return result;
            }
            result = JsonConvert.DeserializeObject<UsageCollectionResult>(scriptResult[0].ToString());
            return result;
        }

		public void Dispose() { }
	}
}
