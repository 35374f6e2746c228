/*
 * Turns the VAC add-on request settings held in its properties into a deployment record and a
 * single local PowerShell operation that runs AddOrDeleteVacAddOn.ps1. GetDeploymentData and
 * AddDefaultOperationTemplateItems both read the same input properties through
 * base.GetInputProperties. The record describes the run by subscription and admin, and the script
 * step receives those inputs as parameters. If the script file cannot be found, no operation is
 * added.
 */
namespace SelbeLix.Billing.Operations
{
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.CommonOperations;
    using SelbeLix.Infra.Operations.Common.Invoker;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class VacAddOnTemplate : BaseOperationTemplate
    {
        public string VacTenantName { get; set; }

        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string AddOnOperation { get; set; }

        public string AdminId { get; set; }

        public string VacWanName { get; set; }

        public int VacUserQuota { get; set; }

        public int VacBandwidth { get; set; }

        public string AddOnId { get; set; }

        public string AddOnName { get; set; }

        public string EmailTo { get; set; }

        public string EmailFrom { get; set; }

        public string SmtpServer { get; set; }

        public string SmtpPort { get; set; }

        public string SmtpPassword { get; set; }

        public string EnableSsl { get; set; }

        public VacAddOnTemplate(string templatesSubLookupPath, string operationTemplateFileName) : base(templatesSubLookupPath, operationTemplateFileName)
        {
        }

        /// <summary>
        /// Builds a deployment record in the Created state with the subscription as both resource
        /// and owner id. It stores the input properties and this template's ToString output so the
        /// run can be rebuilt later.
        /// </summary>
        public override IDeploymentData GetDeploymentData()
        {
            var jsonParams = base.GetInputProperties();
            var operationTemplateJson = this.ToString();
            // With AddOnOperation "Add" the name becomes "VAC - AddOn Add"; the same text is
            // reused as the operation label below.
            var deploymentName = "VAC - AddOn " + AddOnOperation;

            var deploymentInfo = new DeploymentInfo
            {
                DeploymentName = deploymentName,
                ResourceId = SubscriptionId,
                ResourceName = SubscriptionName,
                ResourceType = "VAC - AddOn",
                OwnerEmailId = AdminId,
                OwnerId = SubscriptionId,
                Status = OperationExecutionStatus.Created,
                InputParameters = jsonParams,
                OperationTemplateJson = operationTemplateJson
            };
            return deploymentInfo;
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var invokerAssemblyName = typeof(DefaultOperationsProvider).AssemblyQualifiedName;
            // The bare file name is checked against the current directory first. If found there,
            // it stays relative and is resolved against that directory when the script runs.
            var vacScript = @"AddOrDeleteVacAddOn.ps1";
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, vacScript)))
            {
                // Fallback when the script is not beside the working directory: bin\Scripts under
                // the application base directory.
                vacScript = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\Scripts\AddOrDeleteVacAddOn.ps1");
            }
            // Neither location has the script, so the template is left without this operation
            // rather than failing.
            if (!File.Exists(vacScript)) return;

            var localPowerShellScriptOperationItem = new OperationTemplateItem
            {
                Name = typeof(LocalPowerShellScriptFileOp).AssemblyQualifiedName,
                Label = "VAC - AddOn " + AddOnOperation,
                Provider = invokerAssemblyName,
                Type = OperationTemplateItemType.Required,
            };
            localPowerShellScriptOperationItem.Params.Add("ScriptFileName", vacScript);
            var jsonParams = base.GetInputProperties();
            // The cast needs GetInputProperties to return a Dictionary<string, string>, and each
            // input property is copied in as a script parameter next to ScriptFileName.
            foreach (var keyValuePair in (Dictionary<string, string>)jsonParams)
            {
                localPowerShellScriptOperationItem.Params.Add(keyValuePair.Key, keyValuePair.Value);
            }
            Operations.Add(localPowerShellScriptOperationItem);
        }
    }
}
