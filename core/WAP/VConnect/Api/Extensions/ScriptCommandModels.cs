/*
 * Defines the Azure script commands, which carry connection settings as plain properties instead
 * of building parameters from IConnectionData. AzureTenantOperationBase holds the subscription,
 * AAD application and location settings, and fixes the Azure lookup folders and script namespace.
 * Its AzureConnection constructor unpacks the connection into the flat constructor.
 * AzureResourceOperationBase adds a resource name and type. The concrete commands either name a
 * script file or read one by full path; the full-path ones put a comment naming the path before
 * the script's lines.
 */
namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.Common.PowerShell;
    using System;
    using System.Collections.Generic;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using SelbeLix.WAP.VConnect.DataContracts;

    public abstract class AzureTenantOperationBase : FileBasedScript
    {
        /// <summary>
        /// Returned as ScriptLookupPaths; unlike the list in ConnectionScriptBase, this one starts
        /// with an Azure-specific folder.
        /// </summary>
        private static string[] lookupPaths = new string[]
        {
            "bin\\Scriptlets\\Azure",
            "bin\\Scriptlets",
            "bin\\Extensions\\Scriptlets",
            "Extensions\\Scriptlets",
            "Scriptlets",
            ""
        };
        protected override string[] ScriptLookupPaths { get { return lookupPaths; } }
        protected override string ScriptNamespace
        {
            get
            {
                // Always the Azure scriptlets namespace, whatever ConnectionType holds.
                return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "Azure.Scriptlets");
            }
        }

        public string SubscriptionId { get; set; }
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        public string AADAzureSubscriptionId { get; set; }
        public string AADApplicationId { get; set; }
        public string AADApplicationPassword { get; set; }
        public string AADSubscriptionTenantId { get; set; }
        public string DefaultLocation { get; set; }
        public string ResourceGroupName { get; set; }
        public string Location { get; set; }
        public bool IsAllowManagement { get; set; }
        public bool IsEnabledForProvisioning { get; set; }


        /// <summary>
        /// Dereferences c for every argument, so c must not be null. Note that SubscriptionGuid
        /// feeds AADAzureSubscriptionId.
        /// </summary>
        protected AzureTenantOperationBase(
            string subscriptionId,
            string resourceGroupName,
            string location,
            AzureConnection c) : this(
                    subscriptionId, c.ConnectionId, c.ConnectionName, c.ConnectionType,
                    c.SubscriptionGuid, c.AADApplicationId, c.AADApplicationPassword, c.AADSubscriptionTenantId, c.DefaultLocation,
                    resourceGroupName, location, c.IsAllowManagement, c.IsEnabledForProvisioning
                    )
        {
        }

        /// <summary>
        /// Copies each argument into its matching property without checks, so null values pass
        /// through.
        /// </summary>
        protected AzureTenantOperationBase(
            string subscriptionId, int connectionId, string connectionName, ConnectionTypeEnum connectionType,
            string aadAzureSubscriptionId, string aadApplicationId, string aadApplicationPassword, string aadSubscriptionTenantId, string defaultLocation,
            string resourceGroupName,
            string location,
            bool isAllowManagement,
            bool isEnabledForProvisioning)
        {
            this.SubscriptionId = subscriptionId;
            this.ConnectionId = connectionId;
            this.ConnectionName = connectionName;
            this.ConnectionType = connectionType;

            this.AADAzureSubscriptionId = aadAzureSubscriptionId;
            this.AADApplicationId = aadApplicationId;
            this.AADApplicationPassword = aadApplicationPassword;
            this.AADSubscriptionTenantId = aadSubscriptionTenantId;
            this.DefaultLocation = defaultLocation;

            this.ResourceGroupName = resourceGroupName;
            this.Location = location;
            this.IsAllowManagement = isAllowManagement;
            this.IsEnabledForProvisioning = isEnabledForProvisioning;
        }
    }

    /// <summary>
    /// Adds the name and type of the resource the script acts on.
    /// </summary>
    public abstract class AzureResourceOperationBase : AzureTenantOperationBase
    {
        public string ResourceName { get; set; }
        public string ResourceType { get; set; }

        protected AzureResourceOperationBase(
            string subscriptionId,
            string resourceGroupName,
            string location,
            AzureConnection c,
            string resourceName,
            string resourceType) : 
            base(subscriptionId, resourceGroupName, location, c)
        {
            this.ResourceName = resourceName;
            this.ResourceType = resourceType;
        }
    }

    public class AzureResourceScriptCommand : AzureResourceOperationBase
    {
        private readonly string _scriptFileName;
        public ParameterValues TemplateParams { get; set; }
        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }

        /// <summary>
        /// TemplateParams is stored as given, even when null, unlike the custom commands, which
        /// substitute an empty ParameterValues.
        /// </summary>
        public AzureResourceScriptCommand(
            string subscriptionId,
            string resourceGroupName,
            string location,
            AzureConnection c,
            string resourceName,
            string resourceType,
            ParameterValues templateParams, 
            string scriptFileName, bool isAsyncCallback = false, string asyncStateJson = null) : base(subscriptionId, resourceGroupName, location, c, resourceName, resourceType)
        {
            this._scriptFileName = scriptFileName;
            this.IsAsyncCallback = isAsyncCallback;
            // Sanitized only when non-empty; otherwise it stays null.
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                this.AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }
            TemplateParams = templateParams;
            this.IsAutoGenerateParamVariables = true;
        }

        protected override string ScriptFile
        {
            get
            {
                // Returns the file name given to the constructor, unchanged.
                return _scriptFileName;
            }
        }     
    }

    public class VMImageDetails
    {
        public string Version { get; set; }
        public Object FilterExpression { get; set; }
        public string Skus { get; set; }
        public string Offer { get; set; }
        public string PublisherName { get; set; }
        public string Id { get; set; }
        public string Location { get; set; }
        public string RequestId { get; set; }
        public int StatusCode { get; set; }
    }
    /// <summary>
    /// Adds a list of images alongside the single typed result that ScriptResult carries.
    /// </summary>
    public class GetVMImagesResult : ScriptResult<VMImageDetails>
    {
        public List<VMImageDetails> VmImages { get; set; }
    }
    /// <summary>
    /// Reuses the flat constructor of GetVMImages to run any Azure script given by path.
    /// </summary>
    public class ExecuteAzureScripts : GetVMImages
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;

        public ExecuteAzureScripts(
            string subscriptionId, int connectionId, string connectionName, ConnectionTypeEnum connectionType, string aadAzureSubscriptionId, string aadApplicationId, string aadApplicationPassword, string aadSubscriptionTenantId, string defaultLocation, string resourceGroupName, string location, bool isAllowManagement, bool isEnabledForProvisioning, string scriptPath, string scriptsBaseDir)
            : base(subscriptionId, connectionId, connectionName, connectionType, aadAzureSubscriptionId, aadApplicationId, aadApplicationPassword, aadSubscriptionTenantId, defaultLocation, resourceGroupName, location, isAllowManagement, isEnabledForProvisioning)
        {
            _scriptPath = scriptPath;
            // An empty or null base directory falls back to the inherited ScriptsBaseDir value.
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;
        }

        /// <summary>
        /// Reads the file by full path and puts a block comment naming that path first.
        /// </summary>
        protected override IEnumerable<string> GetScriptText()
        {
            string scriptPath = _scriptPath;
            IEnumerable<string> scriptTextLines = Utils.GetScriptFileByFullPath(
                _scriptsBaseDir,
                scriptPath,
                true);

            List<string> lines = new List<string>
            {
                string.Format("<#  {0}  #>", scriptPath)
            };
            lines.AddRange(scriptTextLines);
            return lines;
        }
    }

    /// <summary>
    /// Runs a script by full path against one Azure resource, with custom command parameters.
    /// </summary>
    public class ExecuteAzureCustomCommand : AzureResourceOperationBase
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;
        public ParameterValues CommandParams { get; set; }

        /// <summary>
        /// Wraps the raw connection data in an AzureConnection, which the base constructor then
        /// unpacks into properties.
        /// </summary>
        public ExecuteAzureCustomCommand(
            string subscriptionId,
            string resourceGroupName,
            string location,
            IConnectionData c,
            string resourceName,
            string resourceType,
            string scriptPath, ParameterValues commandParams, string scriptsBaseDir)
            : base(
                subscriptionId,
                resourceGroupName,
                location, 
                new AzureConnection(c), resourceName, resourceType)
        {
            _scriptPath = scriptPath;
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;
            // A null commandParams, or one whose Values list is null, is replaced by a fresh
            // ParameterValues.
            if (commandParams != null && commandParams.Values != null)
            {
                CommandParams = commandParams;
            }
            else
            {
                CommandParams = new ParameterValues();
            }
            this.IsAutoGenerateParamVariables = true;
        }

        protected override IEnumerable<string> GetScriptText()
        {
            string scriptPath = _scriptPath;
            IEnumerable<string> scriptTextLines = Utils.GetScriptFileByFullPath(
                _scriptsBaseDir,
                scriptPath,
                true);

            List<string> lines = new List<string>
            {
                string.Format("<#  {0}  #>", scriptPath)
            };
            lines.AddRange(scriptTextLines);
            return lines;
        }
    }

    /// <summary>
    /// Only forwards the flat constructor; its behavior comes from AzureTenantOperationBase and
    /// FileBasedScript.
    /// </summary>
    public class GetVMImages : AzureTenantOperationBase
    {
        public GetVMImages(
            string subscriptionId, int connectionId, string connectionName, ConnectionTypeEnum connectionType, string aadAzureSubscriptionId, string aadApplicationId, string aadApplicationPassword, string aadSubscriptionTenantId, string defaultLocation, string resourceGroupName, string location, bool isAllowManagement, bool isEnabledForProvisioning)
            : base(subscriptionId, connectionId, connectionName, connectionType, aadAzureSubscriptionId, aadApplicationId, aadApplicationPassword, aadSubscriptionTenantId, defaultLocation, resourceGroupName, location, isAllowManagement, isEnabledForProvisioning)
        {
        }
    }
}
