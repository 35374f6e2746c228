/*
 * Describes a subscription create, update or delete as a deployable operation template. Public
 * properties carry the subscription's details, and GetDeploymentData packages them with the
 * template's string form into a DeploymentInfo marked as not started.
 * AddDefaultOperationTemplateItems builds the operation list: first a step that reads the
 * connection info, then, if the PowerShell script file can be found, a local PowerShell step that
 * carries the script text and every input property as parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.CommonOperations;
using SelbeLix.Infra.Operations.Common.Invoker;
using SelbeLix.Infra.Operations.SqlOperations;

namespace SelbeLix.Billing.Operations
{
    public class SubscriptionCrudTemplate : BaseOperationTemplate
    {
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public string SubscriptionOperation { get; set; }
        public int State { get; set; }
        public int LifeCycleState { get; set; }
        public string LastErrorMessage { get; set; }
        public int PricingProfileId { get; set; }
        public string AdminId { get; set; }
        public string CoAdminIds { get; set; }
        public Dictionary<string, string> QuotaSettings { get; set; }

        public string EmailTo { get; set; }
        public string EmailFrom { get; set; }
        public string SmtpServer { get; set; }
        public string SmtpPort { get; set; }
        public string SmtpPassword { get; set; }
        public string EnableSsl { get; set; }

        public SubscriptionCrudTemplate(string templatesSubLookupPath, string operationTemplateFileName) : base(templatesSubLookupPath, operationTemplateFileName)
        {
            // QuotaSettings starts empty, so callers can add entries without a null check.
            QuotaSettings = new Dictionary<string, string>();
        }

        public override IDeploymentData GetDeploymentData()
        {
            var inputProperties = GetInputProperties();
            var template = ToString();

            // DeploymentName joins the operation text, so "Create" gives "Subscription Create".
            // SubscriptionId fills both the resource and owner ids, while AdminId fills the owner
            // email field.
            var deploymentData = new DeploymentInfo
            {
                DeploymentName = "Subscription " + SubscriptionOperation,
                ResourceId = SubscriptionId,
                ResourceName = SubscriptionName,
                ResourceType = "Subscription",
                OwnerEmailId = AdminId,
                OwnerId = SubscriptionId,
                Status = OperationExecutionStatus.NotStarted,
                InputParameters = inputProperties,
                OperationTemplateJson = template
            };
            return deploymentData;
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var providerName = typeof(DefaultOperationsProvider).AssemblyQualifiedName;
            // Name is the runtime type's full name, so a subclass reports its own name.
            Name = this.GetType().FullName;
            var op = new OperationTemplateItem
            {
                Name = typeof(ReadConfigConnectionStringOp).AssemblyQualifiedName,
                Label = "Read Billing DB Connection Info",
                Provider = providerName,
                Type = OperationTemplateItemType.Required
            };
            // The connection step is added before the script step, so it comes first in
            // Operations.
            Operations.Add(op);

            var fileName = "SubscriptionCrud.ps1";

            //when executed on server
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, fileName)))
            {
                // When the script is not in the working directory, a fixed server bin folder is
                // tried instead. If neither has the file, no script step is added.
                fileName = Path.Combine("C:\\inetpub\\MgmtSvc-SelbeLixBilling\\bin\\", fileName);
            }

            if (File.Exists(fileName))
            {
                var updateNewOp = new OperationTemplateItem
                {
                    Name = typeof(LocalPowerShellOp).AssemblyQualifiedName,
                    Label = "Subscription Crud Script",
                    Provider = providerName,
                    Type = OperationTemplateItemType.Required
                };

                // The whole script text is embedded in the step rather than referenced by path.
                var programCode = File.ReadAllText(fileName);
                updateNewOp.Params.Add("Script", programCode);

                //add all SubscriptionCrud template properties as param
                foreach (var prop in (Dictionary<string, string>)GetInputProperties())
                {
                    // Each input property becomes a parameter with the same key and value. The
                    // cast throws InvalidCastException if GetInputProperties returns anything
                    // other than a Dictionary<string, string>.
                    updateNewOp.Params.Add(prop.Key, prop.Value);
                }
                Operations.Add(updateNewOp);
            }
        }
    }
}
