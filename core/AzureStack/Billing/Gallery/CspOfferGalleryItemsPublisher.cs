/*
 * Turns each CSP offer into an Azure gallery package and then publishes the packages by running a
 * PowerShell script. Generation copies a template folder into a scratch folder under App_Data for
 * each offer. It rewrites the manifest, string resources and UI definition files there with the
 * offer's data, and GalleryServiceAdminClient.Package then writes an azpkg into the packages
 * folder. An offer whose processing or packaging fails is logged to the Application event log and
 * skipped. DoPublish then hands the packages folder and the caller's parameters to
 * Publish-GalleryPackages.ps1 through PowershellRunner2, which expects the script's last output to
 * be a JSON PowershellResult. PowershellRunner is a separate runner that keeps one runspace open
 * across calls on the same instance.
 */
using Microsoft.Azure.Gallery.Helpers;
using Microsoft.Azure.Gallery.Packaging;
using Microsoft.Azure.Gallery.Service.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading.Tasks;
using System.Web.Hosting;
using SelbeLix.Csp.Common.Models;
using Newtonsoft.Json.Linq;
using System.Text;

namespace SelbeLix.AzureStack.Billing.Gallery
{
    public class CspOfferGalleryItemsPublisher
    {
        // Mono maps a virtual path only through the request's HttpContext, which the controller's awaits leave behind.
        private static string WebAppRootPath { get { return HostingEnvironment.ApplicationPhysicalPath; } }
        private static string AppDataPath { get { return Path.Combine(WebAppRootPath, "App_Data"); } }
        private static string PackageTemplateSourcePath { get { return Path.Combine(WebAppRootPath, @"Gallery\GalleryPackageTemplate\SelbeLix.CloudServiceOffer"); } } 
        /// <summary>
        /// Scratch folder that is deleted and rebuilt for every offer; the template copy is edited
        /// in place here before packaging.
        /// </summary>
        private static string PackageTemplateDestPath { get { return Path.Combine(AppDataPath, @"Gallery\GalleryPackageGenTemp"); } }
        /// <summary>
        /// Output folder for the azpkg files; it is deleted at the start of each generation run,
        /// and its path is passed to the publish script as galleryPackagesRootPath.
        /// </summary>
        private static string PackageGenerationPath { get { return Path.Combine(WebAppRootPath, @"Gallery\Packages"); } }

        public CspOfferGalleryItemsPublisher()
        {

        }
        

        /// <summary>
        /// Generation runs before the first await, so an exception from it faults the returned task
        /// and no script runs; the script receives only the packages folder path, not the map that
        /// generation returns.
        /// </summary>
        public async Task<PublishToGalleryPsResult> PublishCspOffersToGallery(List<CspOfferOut> cspOffers,Dictionary<string,object> inputParams)
        {
            GenerateGalleryItemsResources(cspOffers);
            return await DoPublish(inputParams);
        }

        /// <summary>
        /// Runs a powershell script to upload the 'azpkg' Gallery files to the Publishing till the path specified
        /// </summary>
        /// <returns></returns>
        private static async Task<PublishToGalleryPsResult> DoPublish(Dictionary<string,object> inputParams)
        {
            // The two fixed parameters go in before the caller's, so Dictionary.Add throws
            // ArgumentException if inputParams also contains galleryPackagesRootPath or
            // DeploymentId with the same case; callers must not pass those keys.
            var parameters = new Dictionary<string, object>();
            var scriptWorkingDirectory = Path.Combine(WebAppRootPath,@"Powershell");
            parameters.Add("galleryPackagesRootPath", PackageGenerationPath);
            // A new GUID is made on every call, so no two publishes share a DeploymentId.
            parameters.Add("DeploymentId", Guid.NewGuid());

            foreach (var item in inputParams)
            {
                parameters.Add(item.Key, item.Value);
            }
       
            // The cd runs in the same pipeline before the script, so the script starts with the
            // Powershell folder as its current location.
            var result = await PowershellRunner2.CdAndRunScript(Path.Combine(WebAppRootPath, @"Powershell\Publish-GalleryPackages.ps1"), parameters, scriptWorkingDirectory);
            // TimeTaken is always zero here, and success or failure travels only inside Result,
            // because CdAndRunScript turns exceptions from invoking the script into a failed
            // result.
            return await Task.FromResult(new PublishToGalleryPsResult{TimeTaken = TimeSpan.Zero, Result = result});
        }

        /// <summary>
        /// Generate GalleryItem Resources
        /// </summary>
        /// <param name="cspOffers"></param>
        /// <returns>Dictionay of SourceLocationUri and AzPkg filePath</returns>
        private Dictionary<string, string> GenerateGalleryItemsResources(List<CspOfferOut> cspOffers)
        {
            // PackageGenerationPath is already rooted under the web root, so Path.Combine returns
            // it unchanged and App_Data plays no part in this path.
            var galleryGenPath = Path.Combine(AppDataPath, PackageGenerationPath);
            
            if (Directory.Exists(galleryGenPath))
            {
                // Removing the whole folder means azpkg files from earlier runs, including those
                // for offers no longer in the list, are not left beside the new ones.
                Directory.Delete(galleryGenPath, true); //Delete old stuff
            }

            var azPkgAndMetadata = new Dictionary<string, string>();

            foreach (var cspOffer in cspOffers)
            {

                IList<string> errors;
                //Prepare packagetemplate at destination
                var packageTemplateDestPath = PackageTemplateDestPath;
                // Each offer gets a fresh template copy because ProcessTemplateFiles overwrites
                // the copied files in place; reusing the copy would leave the previous offer's
                // data in UIDefinition.json, whose placeholder would already be gone.
                if (Directory.Exists(packageTemplateDestPath))
                {
                    Directory.Delete(packageTemplateDestPath, true);
                }
              
                // CopyDir creates only the subfolders it finds, so the root folder has to exist
                // before it runs.
                Directory.CreateDirectory(packageTemplateDestPath);
                CopyDir(PackageTemplateSourcePath, packageTemplateDestPath);

                
                var manifestFilePath = Path.Combine(packageTemplateDestPath, "Manifest.json");
                // Dots become hyphens and spaces are dropped. For example, Id 42 and Name "Web App
                // 2.0" give "WebApp2-0" and the item name "CspOffer-42-WebApp2-0"; a null name
                // gives "CspOffer-42-".
                var offerName = (cspOffer.Name ?? "").Replace(".", "-").Replace(" ","");
                var galleryItemName = "CspOffer-" + cspOffer.Id + "-" + offerName;
                var manifest = ProcessTemplateFiles(galleryItemName, cspOffer, manifestFilePath, packageTemplateDestPath,out errors);//Replace the manifest with updated name
                
                // A null manifest means loading or editing the template failed; errors then holds
                // the reasons, and only this offer is skipped.
                if (manifest == null)
                {
                    var nlSepErrorStr = string.Join("\n", errors);

                    var errMsg = "Billing: ManifestProcessing resulted in errors. Csp Offer Id: " + cspOffer.Id + "\n" + nlSepErrorStr;

                    EventLog.WriteEntry("Application",errMsg, EventLogEntryType.Error);

                    continue;
                }

                // Version and publisher come from the template manifest, not from the offer, so
                // they are the same for every offer built from one template.
                var version = manifest.Version;
                var publisher = manifest.Publisher;
                //Write the updated manifest
                File.WriteAllText(manifestFilePath, GetManifestAsString(manifest));
                
                //Start file packaging for gallery upload
                var packageFilePath = Path.Combine(AppDataPath, PackageGenerationPath);
                if (!Directory.Exists(packageFilePath))
                {
                    Directory.CreateDirectory(packageFilePath);
                }

                //Generate the Azpkg Gallery Archive
                var azPkg = GalleryServiceAdminClient.Package(manifestFilePath, packageFilePath, out errors, new GalleryLogger());

                // A package that reports any error is logged and left out of the result map, even
                // if a file path came back.
                if (errors != null && errors.Count > 0)
                {
                    var nlSepErrorStr = string.Join("\n", errors);
                    
                    var errMsg = "Billing: Csp Offer Gallery Package generation resulted in errors. Csp Offer Id: " + cspOffer.Id + "\n" + nlSepErrorStr;
                    
                    EventLog.WriteEntry("Application", errMsg, EventLogEntryType.Error);
                    
                    continue;
                }

                var galleryItemUniqueId = publisher + "." + galleryItemName + "." + version;
                azPkgAndMetadata.Add(galleryItemUniqueId, azPkg);
            }

            return azPkgAndMetadata;
        }

        private static string GetManifestAsString(Manifest manifest)
        {

            // Nulls are omitted, enums are written as names, dates use ISO 8601, and $type is
            // added only where a value's runtime type differs from its declared type.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Include,
                ContractResolver = new DefaultContractResolver(),
                Converters = new List<JsonConverter> { new IsoDateTimeConverter(), new StringEnumConverter() }
            };

            return JsonConvert.SerializeObject(manifest, jsonSerializerSettings);
        }

        /// <summary>
        /// Edits the copied template for one offer and returns the loaded manifest with its Name
        /// set, or null with the reasons in errors. The manifest changes only in memory here, and
        /// the caller writes it back to disk. Any exception is caught and reported through errors,
        /// such as First throwing on a missing CreateUIDefinition artifact or a null Category or
        /// Product.
        /// </summary>
        private Manifest ProcessTemplateFiles(string name, CspOfferOut cspOffer, string manifestFilePath, string packageTemplatePath, out IList<string> errors)
        {
      
            errors = new List<string>();

            try
            {
                Manifest manifest;
                using (var fileStream = File.OpenRead(manifestFilePath))
                {
                   
                    // When loading fails, the manifest library's own error list comes back through
                    // errors.
                    if (Manifest.TryLoadFrom(fileStream, false, out manifest, out errors))
                    {
                        manifest.Name = name;

                    }
                    else
                    {
                        return null;
                    }
                }

                //Update the resx resources file with current metadata - ProductDisplayName anad Description
                var resxFilePath = Path.Combine(packageTemplatePath, @"Strings\resources.resjson");
                //Read the Resx strings JSON string object
                var strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(resxFilePath));
                // Only these two keys are set, and the other resource strings keep their template
                // values; a null name or description is written as an empty string.
                strings["displayName"] = cspOffer.Name ?? "";
                strings["description"] = cspOffer.Description ?? "";
                var stringsStr = JsonConvert.SerializeObject(strings);
                File.WriteAllText(resxFilePath, stringsStr);

                // The artifact path is relative to the template folder, so it is combined with
                // that folder below.
                var createUiDefnPath = manifest.Artifacts.First(x => x.Name == "CreateUIDefinition").Path;
                var uiDefFilePath = Path.Combine(packageTemplatePath, createUiDefnPath);

                var initialData = new
                {
                    tenantId = cspOffer.Id,
                    tenantName = cspOffer.Name,
                    offerCategoryName=cspOffer.Category.Name,
                    offerCategoryId = cspOffer.Category.Id,
                    productId = cspOffer.Product.Id
                };
                // Wrapping the data in an anonymous object yields {"initialData":{...}}, and this
                // text replaces the whole artifact file.
                var initialDataJson = JsonConvert.SerializeObject(new { initialData });
               

                File.WriteAllText(uiDefFilePath, initialDataJson);

                var uiDefinitionPath = Path.Combine(packageTemplatePath, @"UIDefinition.json");
                // The placeholder is matched together with its quotes, so the JSON string literal
                // is swapped for the serialized object itself, e.g. "<initialDataGoesHere>"
                // becomes {"tenantId":42,...}. If the placeholder is absent, the file is rewritten
                // unchanged.
                var uiDefinitionJson = File.ReadAllText(uiDefinitionPath).Replace("\"<initialDataGoesHere>\"", JsonConvert.SerializeObject(initialData));
                File.WriteAllText(uiDefinitionPath, uiDefinitionJson);

                return manifest;

            }
            catch (System.Exception ex)
            {
                // The message is followed by the full exception text, including the stack trace.
                errors.Add(ex.Message +"\n"+ ex);

                return null;
            }
        }
        
        /// <summary>
        /// Destination paths come from replacing the source path text in each path found.
        /// Subfolders are created before files because File.Copy does not create folders, and
        /// existing files are overwritten.
        /// </summary>
        private static void CopyDir(string sourcePath, string destinationPath)
        {
            foreach (var dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));
            }


            foreach (var newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                var destFile = newPath.Replace(sourcePath, destinationPath);
                File.Copy(newPath, destFile, true);
            }
        }

        private static void FixArmTemplate(string packageTemplatePath, Manifest manifest)
        {

            var armTemplateFilePath = manifest.Artifacts.First(x => x.Name == "BillingVM").Path;
            var armTemplateFilePath2 = Path.Combine(packageTemplatePath, armTemplateFilePath);

            var armTemplate = File.ReadAllText(armTemplateFilePath2);

            var replacements = new Dictionary<string, object>();

            var sb = new StringBuilder();
            sb.Append(armTemplate);
            File.WriteAllText(armTemplateFilePath2, sb.ToString());
        }

        /// <summary>
        /// Copies each character into a SecureString and makes it read-only; null throws
        /// ArgumentNullException, and an empty string gives an empty read-only SecureString.
        /// </summary>
        private System.Security.SecureString ConvertToSecureString(string password)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            var securePassword = new System.Security.SecureString();

            foreach (char c in password)
                securePassword.AppendChar(c);

            securePassword.MakeReadOnly();
            return securePassword;
        }




        public void Dispose()
        {
          
        }
    }

    /// <summary>
    /// Gallery logger
    /// </summary>
    public class GalleryLogger : ILogger
    {
        public void Information(string message)
        {
            Log("Info", message);
        }
        public void Error(string message)
        {
            Log("Error", message);
        }
        public void Error(Exception exception)
        {
            // Only the message is logged, so the stack trace and any inner exceptions are dropped.
            Log("Exception", exception.Message);
        }
        public void Warning(string message)
        {
            Log("Warning", message);
        }

        /// <summary>
        /// Every level is written to the Application log with the default Information entry type;
        /// the level appears only in the text, e.g. "GalleryService - Error: text".
        /// </summary>
        private void Log(string level, string message)
        {
            var logMessage = string.Format("GalleryService - {0}: {1}", level, message);
            EventLog.WriteEntry("Application", logMessage);
        }
    }

    /// <summary>
    /// The shape that a script's JSON output is deserialized into; the runners also build it
    /// directly for failures, with IsSuccess false and the reasons in ErrorMessages.
    /// </summary>
    public class PowershellResult
    {
        public bool IsSuccess { get; set; }

        public List<string> ErrorMessages { get; set; }

        public List<string> LogMessages { get; set; }
    }

    /// <summary>
    /// Creates, opens and disposes a separate runspace for each call, so nothing carries over
    /// between scripts.
    /// </summary>
    public class PowershellRunner2
    {
        public static async Task<PowershellResult> CdAndRunScript(string scriptPath,Dictionary<string, object> inputParams,string workingDirectory)
        {

            InitialSessionState iss = InitialSessionState.CreateDefault2();

            using (Runspace rs = RunspaceFactory.CreateRunspace(iss))
            {
                rs.Open();

                using (PowerShell ps = PowerShell.Create())
                {
                    ps.Runspace = rs;
                    ps.Commands.Clear();

                    var cdCmd = new Command("cd");
                    cdCmd.Parameters.Add(new CommandParameter("Path", workingDirectory));
                    ps.Commands.AddCommand(cdCmd);


                    // The script path is used as the command name, and each dictionary entry
                    // becomes a named parameter of that script.
                    var scriptCommand = new Command(scriptPath);

                    foreach (var param in inputParams)
                    {
                        scriptCommand.Parameters.Add(new CommandParameter(param.Key, param.Value));
                    }

                    ps.Commands.AddCommand(scriptCommand);


                    try
                    {
                        var result =  GetResult(ps.Invoke(),ps);
                        // Invoke is synchronous, so the awaited task is already complete.
                        return await Task.FromResult(result);

                    }
                    catch (Exception ex)
                    {

                        // Exceptions from invoking the script, including JSON parsing in
                        // GetResult, become a failed result carrying the full exception text.
                        return await Task.FromResult(new PowershellResult
                        {
                            IsSuccess = false,
                            ErrorMessages = new List<string>
                {
                    "Exception occurred while invoking the Powershell script",
                    ex.ToString()
                }
                        });
                    }
                }
            }

         
        }

        
        /// <summary>
        /// Checks run in order: empty output, then the error stream, then JSON parsing of the last
        /// output object. Because empty output is checked first, a script that writes errors but no
        /// output is reported only as empty, without its error records. Any record in the error
        /// stream fails the run, even when the script also printed a success JSON.
        /// </summary>
        private static PowershellResult GetResult(System.Collections.ObjectModel.Collection<PSObject> scriptResult, PowerShell ps)
        {

            #region Capture Errors

            if (scriptResult == null || scriptResult.Count == 0)
            {
                return new PowershellResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string>
                {
                    "Powershell script returned null or empty result"
                }
                };
            }

            var errors = ps.Streams.Error.ReadAll();

            if (errors.Count > 0)
            {
                var result1 = new PowershellResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string>
                {
                    "Powershell script encountered some errors"
                }
                };

                foreach (var error in errors)
                {
                    result1.ErrorMessages.Add(error.ToString());
                }

                return result1;
            }


            #endregion

            // Only the last output object is read, so earlier output is ignored; text that is not
            // a JSON PowershellResult throws, and the caller's catch reports it.
            var result = JsonConvert.DeserializeObject<PowershellResult>(scriptResult.Last().ToString());

            return result;

        }
    }

    
	 /// <summary>
	 /// Keeps one runspace open across calls on the same instance; Script holds the text of the
	 /// last script passed to RunScript or RunScriptFromFile, which RunUsingPipeline then runs.
	 /// </summary>
	 public class PowershellRunner
    {
        /// <summary>
        /// States in which the stored runspace is replaced rather than reused; BeforeOpen, Opening
        /// and Opened count as usable.
        /// </summary>
        private static readonly List<RunspaceState> InvalidRunspaceStates = new List<RunspaceState>
        {
            RunspaceState.Broken,
            RunspaceState.Disconnected,
            RunspaceState.Disconnecting,
            RunspaceState.Closed,
            RunspaceState.Closing
        };

        private string ScriptPath { get; set; }

        private List<string> ModulesToImport { get; set; }

        private string Script { get; set; }

        private Runspace Runspace { get; set; }

        private bool isDisposed;

        public Task<PowershellResult> RunUsingPipeline(object input)
        {

            // Runs the stored Script with input bound to its inputParam parameter.
            using (Pipeline pipeline = GetOrCreateRunspace().CreatePipeline())
            {
                // With isScript true, "$host" is evaluated as script text, and its output flows as
                // pipeline input into the next command.
                Command myCommand = new Command("$host", true);
                pipeline.Commands.Add(myCommand);

                // Add a second command to the pipeline that specifies a script parameter.
                var command = new Command(Script, true, false);
                command.Parameters.Add(new CommandParameter("inputParam", input));
                pipeline.Commands.Add(command);

                // Pipeline.Invoke blocks, so the returned task is already complete.
                var result = GetResult(pipeline.Invoke(),pipeline);
                return Task.FromResult(result);
            }
        }


        /// <summary>
        /// Runs a diagnostic that returns $PSVersionTable and $Host as JSON strings in LogMessages,
        /// always marked IsSuccess false with the message "Version info".
        /// </summary>
        private static PowershellResult DebugVersion(PowerShell ps)
        {
            ps.AddScript(@"ConvertTo-Json $PSVersionTable; ConvertTo-Json $Host;");
            var results = ps.Invoke().Select(o => o.ToString()).ToList();

            var schtasksJumpStation = results;

            var jumpstationSchedulageResult = GetErrorResult("Version info");
            jumpstationSchedulageResult.LogMessages = schtasksJumpStation;

            return jumpstationSchedulageResult;
        }

        /// <summary>
        /// Unlike the PowerShell overload, this one tests HadErrors instead of the error count and
        /// parses the first output object instead of the last.
        /// </summary>
        private static PowershellResult GetResult(System.Collections.ObjectModel.Collection<PSObject> scriptResult, Pipeline pipeline)
        {

            #region Capture Errors

            if (scriptResult == null || scriptResult.Count == 0)
            {
                return GetErrorResult("Powershell script returned null or empty result");
            }

            if (pipeline.HadErrors)
            {
                var result1 = GetErrorResult("Powershell script encountered some errors");

                var pipelineOutput = pipeline.Error.ReadToEnd();

                foreach (var error in pipelineOutput)
                {
                    result1.ErrorMessages.Add(error.ToString());
                }

                return result1;
            }


            #endregion

             var result = JsonConvert.DeserializeObject<PowershellResult>(scriptResult[0].ToString());

            return result;
            
        }

        /// <summary>
        /// Same checks and last-object parsing as PowershellRunner2.GetResult, including empty
        /// output being reported before any error records.
        /// </summary>
        private static PowershellResult GetResult(System.Collections.ObjectModel.Collection<PSObject> scriptResult, PowerShell ps)
        {

            #region Capture Errors

            if (scriptResult == null || scriptResult.Count == 0)
            {
                return new PowershellResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string>
                {
                    "Powershell script returned null or empty result"
                }
                };
            }

            var errors = ps.Streams.Error.ReadAll();

            if (errors.Count > 0)
            {
                var result1 = new PowershellResult
                {
                    IsSuccess = false,
                    ErrorMessages = new List<string>
                {
                    "Powershell script encountered some errors"
                }
                };

                foreach (var error in errors)
                {
                    result1.ErrorMessages.Add(error.ToString());
                }

                return result1;
            }


            #endregion

            var result = JsonConvert.DeserializeObject<PowershellResult>(scriptResult.Last().ToString());

            return result;

        }

        private static PowershellResult GetErrorResult(string message)
        {
            return new PowershellResult { IsSuccess = false, ErrorMessages = new List<string> { message } };
        }

        /// <summary>
        /// True when no runspace exists or its state is in InvalidRunspaceStates.
        /// </summary>
        private bool IsRunspaceNotValid()
        {
            if (Runspace == null)
                return true;

            var state = Runspace.RunspaceStateInfo.State;
            return InvalidRunspaceStates.Contains(state);
        }

        public async Task<PowershellResult> RunScriptFromFile(string scriptPath, Dictionary<string, object> inputParams)
        {
            // Reading the file happens outside the try, so a missing or unreadable file faults the
            // returned task with the ApplicationException from Utils instead of producing a failed
            // result.
            Script = Utils.ReadFileContents(scriptPath);


            using (PowerShell ps = PowerShell.Create())
            {
                var customPowershell = GetOrCreateRunspace();
                ps.Runspace = customPowershell;
                ps.Commands.Clear();
                // With useLocalScope false the script runs in the runspace's current scope, so
                // variables and functions it defines can remain in the reused runspace for later
                // calls on this instance.
                ps.AddScript(Script, false);
                // Each dictionary entry binds as a named parameter of the script.
                ps.AddParameters(inputParams);

                try
                {
                    var result = GetResult(ps.Invoke(), ps);
                    return await Task.FromResult(result);

                }
                catch (Exception ex)
                {

                    return await Task.FromResult(new PowershellResult
                    {
                        IsSuccess = false,
                        ErrorMessages = new List<string>
            {
                "Exception occurred while invoking the Powershell script",
                ex.ToString()
            }
                    });
                }
            }
        }

        /// <summary>
        /// Must use UnRestricted language mode to be able to Import modules. Be prepared to not see all the output in your Logs, because List is a Runspace Restricted Mode.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="inputParams"></param>
        /// <returns></returns>
        public Task<PowershellResult> RunScript(string script, Dictionary<string, object> inputParams)
        {
            // Not async and without a try, so any exception from invoking or parsing reaches the
            // caller directly instead of becoming a failed result.
            Script = script;

            using (PowerShell ps = PowerShell.Create())
            {
                var customPowershell = GetOrCreateRunspace();
                ps.Runspace = customPowershell;
                ps.Commands.Clear();
                ps.AddScript(script, false);
                ps.AddParameters(inputParams);

                var result = GetResult(ps.Invoke(), ps);
                return Task.FromResult(result);
            }
        }

        /// <summary>
        /// Returns an open Runspace. Recreates Runspace only if the are Challenges statuses. Singleton design pattern.
        /// </summary>
        /// <returns></returns>
        private Runspace GetOrCreateRunspace()
        {
            // An open runspace is reused as is, which keeps imported modules and scope state
            // between calls.
            if (!IsRunspaceNotValid())
            {
                return Runspace;
            }

            if (Runspace != null)
            {
                // Need to try to dispose of the Runspace gracefully
                try
                {
                    // A failing Dispose is ignored; the field is overwritten with a new runspace
                    // below either way.
                    Runspace.Dispose();
                    Runspace = null;

                }
                catch (Exception)
                {
                }
            }

            var iss = InitialSessionState.CreateDefault2();

            // Modules load only when a runspace is created, so a later change to ModulesToImport
            // takes effect only after the runspace is recreated.
            if (ModulesToImport != null && ModulesToImport.Count > 0)
            {
                iss.ImportPSModule(ModulesToImport.ToArray());
            }

                // To be able to Import PSModules, use 
                iss.LanguageMode = PSLanguageMode.FullLanguage;

                Runspace = RunspaceFactory.CreateRunspace(iss);

            // Open is synchronous, so the runspace is usable when returned.
            Runspace.Open();

            return Runspace;

        }


        public void Dispose()
        {
            // Repeat calls return at once.
            if (isDisposed)
                return;

            if (Runspace != null)
            {
                try
                {
                    Runspace.Dispose();
                }
                catch (Exception)
                {
                }

                // Cleared even if Dispose threw.
                Runspace = null;
            }

            isDisposed = true;
        }
    }
}
