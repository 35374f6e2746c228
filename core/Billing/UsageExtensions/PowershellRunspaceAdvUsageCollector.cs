/*
 * Collects usage records by running a PowerShell script from disk against a long-lived runspace
 * that is kept across calls and rebuilt when it breaks or closes. Initialize reads the settings,
 * checks that the script file can be read and builds the first runspace. Each GetRecordsAsync call
 * re-reads the script, gets or rebuilds the runspace, passes the input to the script as inputParam
 * and reads the script's first output object from JSON into the result. When the input carries VAC
 * subscription ids, a separately built runspace is used and then disposed after that call.
 * Exceptions raised during collection become failed results instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using SelbeLix.Billing.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.Billing.UsageExtensions
{
	public class PowershellRunspaceAdvUsageCollector : IUsageCollector
	{
		/// <summary>
		/// States in which the cached runspace can no longer run commands; any other state, such as
		/// Opened or BeforeOpen, lets it be reused.
		/// </summary>
		private static readonly List<RunspaceState> InvalidRunspaceStates = new List<RunspaceState>
		{
			RunspaceState.Broken,
			RunspaceState.Closed,
			RunspaceState.Closing,
			RunspaceState.Disconnected,
			RunspaceState.Disconnecting
		};

		private ILog logger;
		/// <summary>
		/// Kept so GetOrCreateRunspace can later pass the full settings to the VAC runspace
		/// builder.
		/// </summary>
		private IDictionary<string, string> _initSettings=null;
		public CollectorDetails Details { get; private set; }

		private string For { get; set; }
		private int RequestBatchSize { get; set; }
		private string ScriptPath { get; set; }
		private string[] ModulesToImport { get; set; }
		private string Script { get; set; }
		private Runspace Runspace { get; set; }

		/// <summary>
		/// The For, RequestBatchSize and ScriptPath settings are required, and RequestBatchSize
		/// must parse as an int; PSModulesToImport is an optional comma-separated list, so "A,B"
		/// gives two modules.
		/// </summary>
		public void Initialize(IDictionary<string, string> initSettings, ILog logger)
		{
			this.logger = logger;

			_initSettings = initSettings;

			For = _initSettings["For"];
			RequestBatchSize = int.Parse(_initSettings["RequestBatchSize"]);
			ScriptPath = _initSettings["ScriptPath"];
            if (_initSettings.ContainsKey("PSModulesToImport"))
                ModulesToImport = _initSettings["PSModulesToImport"].Split(',');

            // Only the presence of this key selects the VAC path here; its value is not read in
            // this method.
            bool isVacExtension = false;
            if (_initSettings.ContainsKey("VeeamServerName"))
            {
                isVacExtension = true;
            }

			//Read the script in the beginning to check for existence of file and read rights. No need to catch exceptions. Those will be returned to the caller.
			Utils.ReadFileContents(ScriptPath);
            // Builds the runspace up front so setup failures surface from Initialize; in the VAC
            // case the returned runspace is not kept in the Runspace property, so later calls
            // build their own.
            GetOrCreateRunspace(isVacExtension);

            Details = new CollectorDetails
			{
				CollectionFor = For,
				RequestBatchSize = RequestBatchSize
			};
		}

		/// <summary>
		/// Any exception from collection, including a failed script read, becomes a failed result
		/// whose messages are "Exception occurred." followed by the full exception text.
		/// </summary>
		public async Task<UsageCollectionResult> GetRecordsAsync(UsageCollectionInput input)
		{
			try
			{
				return await GetRecordsInternal(input);
			}
			catch (Exception ex)
			{
				UsageCollectionResult result = GetErrorResult("Exception occurred.");
				result.ErrorMessages.Add(ex.ToString());
				return result;
			}
		}

		private Task<UsageCollectionResult> GetRecordsInternal(UsageCollectionInput input)
		{
            // The script is read again on every call, so edits to the file take effect without
            // calling Initialize again.
            Script = Utils.ReadFileContents(ScriptPath);
            using (var ps = PowerShell.Create())
			{
                // The VAC path is chosen per call from the input, not from the setting that
                // Initialize checked.
                bool isVacExtension = input.VacSubscriptionIds.Count > 0; 
                var runspace = GetOrCreateRunspace(isVacExtension);

                ps.Runspace = runspace;
                ps.Commands.Clear();
                ps.AddScript(Script);
				ps.AddParameter("inputParam", input);
                // Parsing is shared with PowershellUsageCollector.GetResult: empty output fails
                // first, then any error records fail the call, and otherwise the first output
                // object's string form is read as JSON.
                UsageCollectionResult result = PowershellUsageCollector.GetResult(ps.Invoke(), ps);
                
                // Close out/Clean Up runspace.
                if (isVacExtension)
                {
                    // A VAC runspace is built for each call, so it is disposed here; the cached
                    // runspace on the other path stays open for reuse.
                    ps.Runspace.Dispose();
                }
                
				return Task.FromResult(result);
			}
		}

		/// <summary>
		/// Runs the script through a Pipeline on the cached Runspace instead of a PowerShell
		/// instance, and parses the output with this class's own GetResult.
		/// </summary>
		private Task<UsageCollectionResult> UsingPipeline(UsageCollectionInput input)
		{
			//https://msdn.microsoft.com/en-us/library/system.management.automation.pipeline(v=vs.85).aspx
			using (Pipeline pipe = Runspace.CreatePipeline())
			{
				Command transportCommand = new Command("$host");
				pipe.Commands.Add(transportCommand);
                // The true flag makes the Command treat Script as script text rather than as a
                // command name.
                Command pcommand = new Command(Script, true);
				pcommand.Parameters.Add(new CommandParameter("inputParam", input));
				pipe.Commands.Add(pcommand);
                var scriptResult = pipe.Invoke();

				return Task.FromResult(GetResult(scriptResult, pipe));
			}
		}

		/// <summary>
		/// Runs a script that serializes $PSVersionTable and $Host to JSON and returns those
		/// strings as log messages on a result marked failed with "Version info".
		/// </summary>
		private static UsageCollectionResult DebugVersion(PowerShell ps)
		{
			ps.AddScript("ConvertTo-Json $PSVersionTable; ConvertTo-Json $Host;");
			List<string> scriptResult = ps.Invoke().Select(o => o.ToString()).ToList();
			UsageCollectionResult output = GetErrorResult("Version info");
			output.LogMessages = scriptResult;
			return output;
		}

		/// <summary>
		/// Returns the cached runspace while IsRunspaceNotValid is false. Otherwise it disposes the
		/// old runspace and builds a new one, either through the VAC builder or from a default
		/// session state.
		/// </summary>
		private Runspace GetOrCreateRunspace(bool isVacExtension=false)
		{
            if (!IsRunspaceNotValid())
            {
                return Runspace;
            }

		    if (Runspace != null)
			{
				try
				{
					Runspace.Dispose();
				    Runspace = null;
				}
				catch (Exception)
				{
					//nothing much to do here. It said it'll clean up itself.
				}
			}

            Runspace r;

            if (isVacExtension)
            {
                // If this is a VAC call, the script that we read from the file is an extensionscript where we can ignore the runspace provided to us
                // In this case, we need to create the runspace that the extension script will run in.
                var vacRunspaceCreator = new WAP.VAC.VacRunspaceCreator(_initSettings);
                try
                {
                    r = vacRunspaceCreator.GetOrCreateRunspaceForVac();
                }
                catch (Exception ex)
                {
                    // The failure is logged as a warning instead of thrown, and the Runspace
                    // property's current value is returned in place of a new runspace.
                    logger.WriteWarning($"Error creating runspace for Veeam Extension: {ex.Message}");
                    r = Runspace;
                }
            }
            else
            {
                // CreateDefault2 loads only the core commands; the configured modules are added on
                // top, and full language mode allows any script construct.
                InitialSessionState iss = InitialSessionState.CreateDefault2();
                
                if (ModulesToImport != null)
                {
                    iss.ImportPSModule(ModulesToImport);
                }
                iss.LanguageMode = PSLanguageMode.FullLanguage;
                
                // Unlike on the VAC path, this runspace is stored in the property, so later calls
                // reuse it until it reaches one of the invalid states.
                Runspace = RunspaceFactory.CreateRunspace(iss);
                
                Runspace.Open();
                
                logger.WriteDebug("Created Runspace with version: " + Runspace.Version);
                return Runspace;
            }

            return r;

		}

		/// <summary>
		/// Makes the same checks as PowershellUsageCollector.GetResult but reads errors from the
		/// Pipeline: empty output is reported before errors are checked, and only the first output
		/// object is deserialized.
		/// </summary>
		private UsageCollectionResult GetResult(Collection<PSObject> scriptResult, Pipeline pipeline)
		{
            UsageCollectionResult result;
            
            if (scriptResult == null || scriptResult.Count == 0)
            {
                return GetErrorResult("Powershell script returned null or empty result");
            }
            
            if (pipeline.HadErrors)
            {
                result = GetErrorResult("Powershell script encountered some errors");
                foreach (object error in pipeline.Error.ReadToEnd())
                {
                    result.ErrorMessages.Add(error.ToString());
                }
                return result;
            }
            
            result = JsonConvert.DeserializeObject<UsageCollectionResult>(scriptResult[0].ToString());
            return result;
		}

		private static UsageCollectionResult GetErrorResult(string message)
		{
			return new UsageCollectionResult
			{
				IsSuccess = false,
				ErrorMessages = new List<string> { message }
			};
		}

		private bool IsRunspaceNotValid()
		{
            if (Runspace == null)
            {
                return true;
            }
            RunspaceState state = Runspace.RunspaceStateInfo.State;
            
            return InvalidRunspaceStates.Contains(state);
		}

        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first one.
        /// </summary>
        bool isDisposed;
		public void Dispose()
		{
            if (isDisposed)
            {
                return;
            }

            if (Runspace != null)
			{
				try
				{
					Runspace.Dispose();
				}
				catch (Exception)
				{
					//nothing much to do here. It said it'll clean up itself.
				}
			    Runspace = null;
			}

		    isDisposed = true;
		}
	}
}
