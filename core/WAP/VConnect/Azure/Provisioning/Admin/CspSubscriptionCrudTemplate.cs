/*
 * Builds an operation template for a CSP subscription action. The constructor stores the
 * connection and action settings, then calls Init. AddDefaultOperationTemplateItems adds up to
 * three non-reversible ConnectionScriptOp steps, one for each PowerShell script it can find, in a
 * fixed order. Each step carries the script path and every input property as parameters.
 * GetDeploymentData wraps the same input properties and the template's string form in a
 * DeploymentInfo record with status Created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Common.Operations;

namespace SelbeLix.WAP.VConnect.Azure.Provisioning.Admin
{
    public class CspSubscriptionCrudTemplate : BaseOperationTemplate
    {
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Appended to the deployment name and to each step label; for example "Create" gives
        /// "Subscription Create".
        /// </summary>
        public string CspSubscriptionOperation { get; set; }
        public string CspOfferId { get; set; }
        public string CspCustomerTenantId { get; set; }
        public string CspCustomerSubscriptionId { get; set; }
        public bool IsAzureSubscription { get; set; }
        public string CspAdminUserName { get; set; }
        public string CspAdminPassword { get; set; }
        public string AzureConnectApplicationName { get; set; }
        public string AzureConnectApplicationHomePageUrl { get; set; }
        public string AzureConnectApplicationIdUrl { get; set; }
        public string AzureConnectApplicationPassword { get; set; }
        public long PlatformConnectionId { get; set; }
        public string ConnectionType { get; set; }

        /// <summary>
        /// Stored as OwnerEmailId in the deployment record.
        /// </summary>
        public string Admin { get; set; }

        public string TemplatesSubLookupPath { get; set; }

        public string OperationTemplateFileName { get; set; }

        /// <summary>
        /// Init runs last, so properties not taken here, such as SubscriptionId or Admin, are still
        /// at their defaults when it runs.
        /// </summary>
        public CspSubscriptionCrudTemplate(long platformConnectionId, string connectionType, string cspSubscriptionOperation, string templatesSubLookupPath, string operationTemplateFileName) : base(templatesSubLookupPath, operationTemplateFileName)
        {
            CspSubscriptionOperation = cspSubscriptionOperation;
            TemplatesSubLookupPath = templatesSubLookupPath;
            OperationTemplateFileName = operationTemplateFileName;
            PlatformConnectionId = platformConnectionId;
            ConnectionType = connectionType;
            Init();
        }

        public override IDeploymentData GetDeploymentData()
        {
            // The template's ToString output is stored as OperationTemplateJson alongside the
            // input properties.
            JsonParameters inputParams = GetInputProperties();
            string operationJson = ToString();
            return new DeploymentInfo
            {
                DeploymentName = "Subscription " + CspSubscriptionOperation,
                ResourceId = CspCustomerSubscriptionId,
                ResourceType = "Subscription",
                OwnerEmailId = Admin,
                OwnerId = SubscriptionId,
                Status = DeploymentStatus.Created,
                InputParameters = inputParams,
                OperationTemplateJson = operationJson
            };
        }


        protected override void AddDefaultOperationTemplateItems()
        {
            // The template is named by its full runtime type name.
            Name = GetType().FullName;
            
            // Lookup order is the process's current directory, then a fixed install bin folder. If
            // the script is in neither, its step is silently left out, so a template can end up
            // with zero to three operations.
            string scriptFileName = "CspSubscription.ps1";
            // If the file is found here, scriptFileName stays a bare relative name, so the next
            // check and the step both resolve it against the current directory.
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory,scriptFileName)))
            {
                scriptFileName =Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLix-VConnect\bin\",scriptFileName);
            }
            if (File.Exists(scriptFileName))
            {
                var op1 = new OperationTemplateItem
                {
                    Name = typeof(ConnectionScriptOp).FullName,
                    Label = "Create Azure Management Ad App" + CspSubscriptionOperation,
                    Provider = "AzureOperationsProvider",
                    Type = OperationTemplateItemType.NotReversible
                };

                // The script path is added first, then every input property is copied in as a
                // string parameter.
                op1.Params.Add("ScriptFileName", scriptFileName);

                foreach (KeyValuePair<string, string> prop in GetInputProperties())
                {
                    op1.Params.Add(prop.Key, prop.Value);
                }

                Operations.Add(op1);
            }

            // Reassigning the bare name restarts the same two-place lookup for the second script.
            scriptFileName = "CspAddVConnectConnection.ps1";
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory,scriptFileName)))
            {
                scriptFileName =Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLix-VConnect\bin\",scriptFileName);
            }
            if (File.Exists(scriptFileName))
            {
                var op1 = new OperationTemplateItem
                {
                    Name = typeof(ConnectionScriptOp).FullName,
                    Label = "Add VConnect Connection" + CspSubscriptionOperation,
                    Provider = "AzureOperationsProvider",
                    Type = OperationTemplateItemType.NotReversible
                };

                op1.Params.Add("ScriptFileName", scriptFileName);

                foreach (KeyValuePair<string, string> prop in GetInputProperties())
                {
                    op1.Params.Add(prop.Key, prop.Value);
                }

                Operations.Add(op1);
            }
            
            
            
            
            // Steps are added in this order, so the VM templates script comes after the connection
            // script.
            scriptFileName = "CspAddVConnectDefaultVmTemplates.ps1";
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory,scriptFileName)))
            {
                scriptFileName =Path.Combine(@"C:\inetpub\MgmtSvc-SelbeLix-VConnect\bin\",scriptFileName);
            }
            if (File.Exists(scriptFileName))
            {
                var op1 = new OperationTemplateItem
                {
                    Name = typeof(ConnectionScriptOp).FullName,
                    Label = "Add VConnect VM Templates" + CspSubscriptionOperation ,
                    Provider = "AzureOperationsProvider",
                    Type = OperationTemplateItemType.NotReversible
                };

                op1.Params.Add("ScriptFileName", scriptFileName);

                foreach (var prop in GetInputProperties())
                {
                    op1.Params.Add(prop.Key, prop.Value);
                }

                Operations.Add(op1);
            }
        }




    }
}
