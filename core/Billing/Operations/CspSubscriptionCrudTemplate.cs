namespace SelbeLix.Billing.Operations
{
    using System;
    using Infra.Operations.Common;
    using Infra.Operations.Common.CommonOperations;
    using Infra.Operations.Common.Invoker;
    using Infra.Operations.SqlOperations;
    using System.IO;

    /// <summary>
    /// Builds an operation template that reads the billing connection info first, then runs
    /// whichever of the four provisioning scripts exist on disk, in a fixed order.
    /// </summary>
    public class CspSubscriptionCrudTemplate : BaseOperationTemplate
    {
        public String SubscriptionId { get; set; }

        public String CspSubscriptionOperation { get; set; }

        public String CspOfferId { get; set; }

        public String CspCustomerTenantId { get; set; }

        public String CspCustomerSubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the subscription is an Azure subscription.
        /// </summary>
        public bool IsAzureSubscription { get; set; }

        public String CspAdminUserName { get; set; }

        public String CspAdminPassword { get; set; }

        public string AzureConnectApplicationName { get; set; }
        public string AzureConnectApplicationHomePageUrl { get; set; }
        public string AzureConnectApplicationIdUrl { get; set; }
        public string AzureConnectApplicationPassword { get; set; }

        public String Admin { get; set; }

        public CspSubscriptionCrudTemplate(string cspSubscriptionOperation, string templatesSubLookupPath, string operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
            this.CspSubscriptionOperation = cspSubscriptionOperation;
        }

        public override IDeploymentData GetDeploymentData()
        {
            JsonParameters inputProperties = this.GetInputProperties();
            // The template is serialized into the deployment record along with the input
            // properties.
            string jsonObj = this.ToString();
            return new DeploymentInfo
            {
                DeploymentName = "Subscription " + this.CspSubscriptionOperation,
                ResourceId = this.CspCustomerSubscriptionId,
                ResourceType = "Subscription",
                OwnerEmailId = this.Admin,
                OwnerId = this.SubscriptionId,
                Status = OperationExecutionStatus.InProgress,
                InputParameters = inputProperties,
                OperationTemplateJson = jsonObj
            };
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var opProviderAssemblyString = typeof(DefaultOperationsProvider).AssemblyQualifiedName;
            // The template name is the runtime type name, so subclasses get their own name.
            this.Name = this.GetType().FullName;

            var opRead = new OperationTemplateItem
            {
                Name = typeof(ReadConfigConnectionStringOp).AssemblyQualifiedName,
                Label = "Read Billing DB Connection Info",
                Provider = opProviderAssemblyString,
                Type = OperationTemplateItemType.Sequential
            };
            // Added first so the scripts that follow run after the connection info is read.
            this.Operations.Add(opRead);
            
            //Define file full path. Sometimes web job executable directory and current directory might differ.
            string psFileName = this.CspSubscriptionOperation + "CspSubscription.ps1";
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory,psFileName)))
            {
                // Fallback install folder; if the script is missing there too, the step is
                // silently left out.
                psFileName = Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\", psFileName);
            }

            if (File.Exists(psFileName))
            {
                //Call a powershell file to deploy according to what the operation is.
                var opCspSubscriptionAzureMgmtAdApp = new OperationTemplateItem
                {
                    Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName,
                    Label = "Create Azure Management Ad App" + this.CspSubscriptionOperation,
                    Provider = opProviderAssemblyString,
                    Type = OperationTemplateItemType.Sequential
                };
                opCspSubscriptionAzureMgmtAdApp.Params.Add("ScriptFileName", psFileName);

                //Add each input parameter as a param to be used with the operation.
                foreach (var elem in this.GetInputProperties())
                {
                    opCspSubscriptionAzureMgmtAdApp.Params.Add(elem.Key, elem.Value);
                }

                this.Operations.Add(opCspSubscriptionAzureMgmtAdApp);
            }


            //Define file full path. Sometimes web job executable directory and current directory might differ.
            string vconnectNewConfigFileName = "CspAddVConnectConnection.ps1";
            // Unlike the first script, this name does not depend on the operation, so it runs for
            // every operation when present.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, vconnectNewConfigFileName)))
            {
                vconnectNewConfigFileName = Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\", vconnectNewConfigFileName);
            }

            if (File.Exists(vconnectNewConfigFileName))
            {
                //Call a powershell file to deploy according to what the operation is.
                var opCspSubscriptionAddVconnectConfig = new OperationTemplateItem
                {
                    Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName,
                    Label = "Add VConnect Connection" + this.CspSubscriptionOperation,
                    Provider = opProviderAssemblyString,
                    Type = OperationTemplateItemType.Sequential
                };
                opCspSubscriptionAddVconnectConfig.Params.Add("ScriptFileName", vconnectNewConfigFileName);

                //Add each input parameter as a param to be used with the operation.
                foreach (var elem in this.GetInputProperties())
                {
                    opCspSubscriptionAddVconnectConfig.Params.Add(elem.Key, elem.Value);
                }

                this.Operations.Add(opCspSubscriptionAddVconnectConfig);
            }

            //Define file full path. Sometimes web job executable directory and current directory might differ.
            string vconnectNewVmTemplatesFileName = "CspAddVConnectDefaultVmTemplates.ps1";
            // Also independent of the operation; runs after the connection script when both exist.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, vconnectNewVmTemplatesFileName)))
            {
                vconnectNewVmTemplatesFileName = Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\", vconnectNewVmTemplatesFileName);
            }

            if (File.Exists(vconnectNewVmTemplatesFileName))
            {
                //Call a powershell file to deploy according to what the operation is.
                var opCspSubsCrAddVconnectVmTemplates = new OperationTemplateItem
                {
                    Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName,
                    Label = "Add VConnect VM Templates" + this.CspSubscriptionOperation,
                    Provider = opProviderAssemblyString,
                    Type = OperationTemplateItemType.Sequential
                };
                opCspSubsCrAddVconnectVmTemplates.Params.Add("ScriptFileName", vconnectNewVmTemplatesFileName);

                //Add each input parameter as a param to be used with the operation.
                foreach (var elem in this.GetInputProperties())
                {
                    opCspSubsCrAddVconnectVmTemplates.Params.Add(elem.Key, elem.Value);
                }

                this.Operations.Add(opCspSubsCrAddVconnectVmTemplates);
            }

            //Define file full path. Sometimes web job executable directory and current directory might differ.
            string updateWapPlanCommandName = "CspUpdateWapPlan.ps1";
            // Added last, so the plan update follows the other scripts.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, updateWapPlanCommandName)))
            {
                updateWapPlanCommandName = Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLixBilling\bin\", updateWapPlanCommandName);
            }

            if (File.Exists(updateWapPlanCommandName))
            {
                //Call a powershell file to deploy according to what the operation is.
                var opCspUpdateWapPlanCommandName = new OperationTemplateItem
                {
                    Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName,
                    Label = "Update Wap Plan" + this.CspSubscriptionOperation,
                    Provider = opProviderAssemblyString,
                    Type = OperationTemplateItemType.Sequential
                };
                opCspUpdateWapPlanCommandName.Params.Add("ScriptFileName", updateWapPlanCommandName);

                //Add each input parameter as a param to be used with the operation.
                foreach (var elem in this.GetInputProperties())
                {
                    opCspUpdateWapPlanCommandName.Params.Add(elem.Key, elem.Value);
                }

                this.Operations.Add(opCspUpdateWapPlanCommandName);
            }
        }
    }
}
