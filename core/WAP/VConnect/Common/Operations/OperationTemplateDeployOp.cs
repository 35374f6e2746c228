/*
 * Deploys an operation template: Execute finds the template JSON, merges the caller's input values
 * into its parameter definitions, and stores a new deployment row whose id goes back in a
 * wait-for-async result. GetAsyncResult later reads that id back from the async state and maps the
 * row's status to an error, success or continued wait. The settable properties (subscription,
 * user, template id, name and path, and the two flags) must be filled before Execute, since
 * template lookup and the deployment record both read them. The repository is created and disposed
 * separately by each of the two calls.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class OperationTemplateDeployOp : VConnectOperation
    {
        // Subscription ID
        private string subscriptionId;

        // UserName that starts this operation
        private string userName;

        // The resource group name create the resources in.
        private string resourceGroupName;

        // OperationTemplate Id of the repository templare model.
        private int operationTemplateId;

        // OperationTemplate Name.
        private string operationTemplateName;

        // Operation Template path in this machine.
        private string operationTemplatePath;

        //Is operation template preferred on file system
        private bool isPreferOperationTemplateOnFileSystem;

        //Is secure params encrypted
        private bool isSecureParamsEncrypted;

      
        public OperationTemplateDeployOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public string SubscriptionId
        {
            get
            {
                return subscriptionId;
            }
            set
            {
                subscriptionId = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        public string ResourceGroupName
        {
            get
            {
                return resourceGroupName;
            }
            set
            {
                resourceGroupName = value;
            }
        }

        public int OperationTemplateId
        {
            get
            {
                return operationTemplateId;
            }
            set
            {
                operationTemplateId = value;
            }
        }


        public string OperationTemplateName
        {
            get
            {
                return operationTemplateName;
            }
            set
            {
                operationTemplateName = value;
            }
        }
        
        public string OperationTemplatePath
        {
            get
            {
                return operationTemplatePath;
            }
            set
            {
                operationTemplatePath = value;
            }
        }

        public bool IsPreferOperationTemplateOnFileSystem
        {
            get
            {
                return isPreferOperationTemplateOnFileSystem;
            }
            set
            {
                isPreferOperationTemplateOnFileSystem = value;
            }
        }

           public bool IsSecureParamsEncrypted
        {
            get
            {
                return isSecureParamsEncrypted;
            }
            set
            {
                isSecureParamsEncrypted = value;
            }
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <returns> Operation Result Object. Use OperationResult::GetWaitForAsyc to return the operation id.</returns>
        public override OperationResult Execute()
        {
            // Set on both paths, so any exception from template lookup or deployment creation ends
            // as an error result rather than leaving the caller's exception unhandled.
            OperationResult opResult;
            using (IVConnectOpsProviderRepository repository = this.RepositoryFactory.Create())
            {
                try
                {
                    // The template has to be loaded before the deployment is created, because
                    // CreateDeployment parses this JSON to build the stored parameter set.
                    var templateJson = GetTemplateJson(repository);

                    var deploymentOut = CreateDeployment(repository, templateJson);

                    // Only the new deployment id is carried forward; GetAsyncResult deserializes
                    // its asyncState as this same type to find the row again.
                    var deployInfo = new OperationTemplateDeployInfo();
                    deployInfo.DeploymentId = deploymentOut.DeploymentId;

                    opResult = OperationResult.GetWaitForAsyc(
                        nameof(TemplateDeployOperationInput.OpName),
                        deployInfo);
                }
                catch (Exception e)
                {
                    // The message is both logged and returned in the error result, so the caller
                    // sees the same text as the event log.
                    EventLogLogger.LogError(e.Message);
                    opResult = OperationResult.GetCompletedWithError(
                        nameof(OperationTemplateDeployOp),
                        e.Message);
                }
            }

            return opResult;
        }

        /// <summary>
        /// Gets the asynchronous result.
        /// </summary>
        /// <param name="asyncState">.</param>
        /// <returns> Operation Result Object. Use OperationResult::GetWaitForAsyc to return the operation id.</returns>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            OperationResult opResult;
            var opData = JsonConvert.DeserializeObject<OperationTemplateDeployInfo>(asyncState);
            using (var repository = this.RepositoryFactory.Create())
            {
                // The repository is cast through IVConnectRepository to reach the Deployments set;
                // Single throws when no row, or more than one, has the id, and that exception is
                // not caught here.
                var deployment = ((IVConnectDataContext)(IVConnectRepository)repository).Deployments
                    .Single(d => d.DeploymentId == opData.DeploymentId);

                switch (deployment.Status)
                {
                    case DeploymentStatus.Error:
                    case DeploymentStatus.Stopped:
                    case DeploymentStatus.Failed:
                        opResult = OperationResult.GetCompletedWithError(
                            $"Operation Template Deployment {deployment.DeploymentId} Stopped or Failed with status {deployment.StatusString}");
                        break;

                    case DeploymentStatus.Succeeded:
                        opResult = OperationResult.GetSuccess(
                            nameof(OperationTemplateDeployOp));
                        break;

                    // Any status not listed above, including Unknown, which every new deployment
                    // starts with, keeps waiting and returns the same opData so the next poll
                    // looks up the same deployment.
                    default:
                        opResult = OperationResult.GetWaitForAsyc(
                            $"Operation Template deployment for deployment Id {deployment.DeploymentId} is still in progress.  Deployment status {deployment.StatusString}",
                            opData);
                        break;
                }

            }

            return opResult;
        }

        /// <summary>
        /// Returns null when OperationTemplateId is negative or when no source yields text; a
        /// stored record, once found, is the only source tried, and the file-system fallbacks run
        /// only when the repository has no record for the id.
        /// </summary>
        private string GetTemplateJson(IVConnectOpsProviderRepository repository)
        {
            string templateJson = null;

            if (this.OperationTemplateId >= 0)
            {
                var opTempFromRepository = repository.GetOperationTemplate(this.OperationTemplateId);

                if (opTempFromRepository != null)
                {
                    // Stored JSON wins over files. With empty JSON, TemplatePath is read as a file
                    // if it is one; otherwise it is treated as a folder, e.g. path D:\t and Name
                    // x.json read D:\t\x.json.
                    if (!string.IsNullOrEmpty(opTempFromRepository.TemplateJson))
                    {
                        templateJson = opTempFromRepository.TemplateJson;
                    }
                    else if (File.Exists(opTempFromRepository.TemplatePath))
                    {
                        templateJson = File.ReadAllText(opTempFromRepository.TemplatePath);
                    }
                    else
                    {
                        var templateFilePath = Path.Combine(opTempFromRepository.TemplatePath, opTempFromRepository.Name);
                        if (File.Exists(templateFilePath))
                            templateJson = File.ReadAllText(templateFilePath);
                    }
                }
                else // If the selbelix does not know of the operation id, load it from files
                {
                    // Without a repository record, the properties set on this operation play the
                    // same role: OperationTemplatePath as a file, then as a folder joined with
                    // OperationTemplateName.
                    if (File.Exists(this.OperationTemplatePath))
                    {
                        templateJson = File.ReadAllText(this.OperationTemplatePath);
                    }
                    else
                    {
                        var templateFilePath = Path.Combine(this.OperationTemplatePath, this.OperationTemplateName);
                        if (File.Exists(templateFilePath))
                            templateJson = File.ReadAllText(templateFilePath);
                    }

                    // An empty file counts as not found here too, so the fixed folder list is
                    // still searched.
                    if (string.IsNullOrEmpty(templateJson))
                    {
                        // Folders are tried in this order and the first one holding a file named
                        // OperationTemplateName is read; the configured folder comes first and the
                        // application's base directory last.
                        foreach (var templatePath in new[] {SelbeLixConfiguration.OperationTemplates,
                            @"C:\Program Files\Microsoft Trisul\OperationTemplates",
                            @"C:\Program Files\Microsoft SelbeLix\OperationTemplates",
                            @"C:\Program Files\VeldeRen\OperationTemplates",
                            string.Concat(Path.GetPathRoot(Environment.SystemDirectory), "Program Files(x86)\\VeldeRen\\OperationTemplates"),
                            AppDomain.CurrentDomain.BaseDirectory })
                        {
                            var templateFilePath = Path.Combine(templatePath, this.OperationTemplateName);
                            if (File.Exists(templateFilePath))
                            {
                                templateJson = File.ReadAllText(templateFilePath);
                                break;
                            }
                        }
                    }
                }
            }

            return templateJson;
        }

        /// <summary>
        /// Returns the stored deployment as the repository hands it back after SaveChanges, so its
        /// DeploymentId is the value Execute reports.
        /// </summary>
        private IDeploymentData CreateDeployment(IVConnectOpsProviderRepository repository, string templateJson)
        {
            var template = OperationTemplate.Load(templateJson);
            // A template without parameter definitions gets an empty list so the loop below and
            // the template's serialization work on a list rather than null.
            if (template.InputParamDefinitions == null)
            {
                template.InputParamDefinitions = new List<OperationParameterDef>();
            }


            foreach (var paramDef in template.InputParamDefinitions)
            {
                // Keys are matched exactly, case included; a matching input value replaces the
                // template default, and with duplicate keys the first one is used.
                if (this.InputParameters.Any(x => x.Key == paramDef.Name))
                {
                    var inputParam = this.InputParameters.First(x => x.Key == paramDef.Name);

                    paramDef.DefaultValue = inputParam.Value;
                }
                // Only securestring parameters with a non-empty value are decrypted, and only when
                // IsSecureParamsEncrypted is set; the base directory is passed to
                // DataProtector.Unprotect along with the value.
                if ((paramDef.Type == "securestring") && !string.IsNullOrEmpty(paramDef.DefaultValue) && IsSecureParamsEncrypted) //Decrypt Password
                {
                    try
                    {
                        // If decryption throws CryptographicException the value stays as it was,
                        // so a plain value passed with the flag set still reaches the deployment
                        // unchanged.
                        paramDef.DefaultValue = DataProtector.Unprotect(paramDef.DefaultValue, AppDomain.CurrentDomain.BaseDirectory);
                    }
                    catch (CryptographicException)
                    {
                        //Leave it as is
                    }
                }
            }

            // The template, now carrying the merged defaults, is serialized and stored as the
            // deployment's OperationTemplateJson.
            var inputParameter = template.ToString();
            var depl = this.GetDeploymentData(template.Name, inputParameter);

            IVConnectRepository vConnectRepository = (IVConnectRepository)repository;
            // The deployment's InputParameters hold the caller's raw input minus bookkeeping keys,
            // separate from the merged and possibly decrypted values inside the template JSON.
            depl.InputParameters = GetFilteredInputParameters();
            // Create a deploymentobj for these operation
            var deploymentOut = vConnectRepository.AddDeployment(new DeploymentData(depl));
            // SaveChanges runs right after AddDeployment so the row, and its id, exist before
            // Execute returns.
            vConnectRepository.SaveChanges();

            return deploymentOut;
        }


        /// <summary>
        /// Copies every input pair except the listed keys, compared ignoring case; e.g.
        /// Operation-Name=a, operation-id=7, vmName=b keeps only vmName=b.
        /// </summary>
        private JsonParameters GetFilteredInputParameters()
        {
            // Special treatment for these parameters as the are used in identifying the parent operation
            string[] idenTreatedParameters = { "CreatedByModuleVersion","Operation-Name",
                "Operation-Id", "InsideOut","CreatedByModuleKey","ScriptOperationName","IsSecureParamsEncrypted", "TemplateDeployment"};

            var paramJObject = new JsonParameters();
            foreach (var param in this.InputParameters)
            {
                if (idenTreatedParameters.Contains(param.Key, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                paramJObject.Add(param.Key, param.Value);
            }

            return paramJObject;
        }


        /// <summary>
        /// Builds the unsaved deployment record; for a template named NewVm the deployment name is
        /// OperationTemplateDeployOp-NewVm, and it starts with status Unknown.
        /// </summary>
        private IDeploymentData GetDeploymentData(string operationName, string jsonInput)
        {
            // Create equivalent DataObject.
            var depl = new DeploymentInfo
            {
                DeploymentName = $"{nameof(OperationTemplateDeployOp)}-{operationName}",
                ResourceType = "OperationTemplate",
                OwnerEmailId = this.UserName,
                OwnerId = this.SubscriptionId,
                Status = DeploymentStatus.Unknown,
                OperationTemplateJson = jsonInput,
                IsSecureParamsEncrypted = IsSecureParamsEncrypted
            };

            return depl;
        }

        /// <summary>
        /// Runs InputTextSanitizer.Validate on each parameter value with its name; a null
        /// collection is skipped without any check.
        /// </summary>
        protected virtual void CheckInputParamsForSafePowerShellUse(ParameterValues paramValues)
        {
            if (paramValues == null)
                return;

            foreach (var paramVal in paramValues.Values)
            {
                InputTextSanitizer.Validate(paramVal.Value, paramVal.Name, true);
            }
        }

        /// <summary>
        /// Holds a list of deployment infos, created empty by the constructor so Deployments starts
        /// non-null.
        /// </summary>
        public class OperationTemplateDeployAsyncData
        {
            public OperationTemplateDeployAsyncData()
            {
                Deployments = new List<OperationTemplateDeployInfo>();
            }

            public List<OperationTemplateDeployInfo> Deployments { get; set; }
        }

        /// <summary>
        /// The async state passed between Execute and GetAsyncResult, holding just the deployment
        /// row's id.
        /// </summary>
        public class OperationTemplateDeployInfo
        {
            public long DeploymentId{ get; set; }
        }
    }
}
