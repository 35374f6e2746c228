/*
 * Defines the script commands that run PowerShell against a platform connection, plus the small
 * result types that scripts return through ScriptResult. ConnectionScriptBase takes an
 * IConnectionData and flattens its settings into String parameters, which it appends to the
 * caller's ParameterValues. It also places credential objects in ScriptVariables and picks the
 * script namespace from the connection type. ConnectionScriptCommand and
 * InvokeParameterAdvancedOptionsScript build on it to load a script file, while the SPF commands
 * build on SpfVmCloudResourceOperationBase. Each GetScriptText here returns the file's lines
 * preceded by a PowerShell block comment naming the script path.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    /// <summary>
    /// Runs a script file, addressed by a path under a base directory, with the connection's
    /// settings already merged into its parameters.
    /// </summary>
    public class InvokeParameterAdvancedOptionsScript : ConnectionScriptBase
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;
        public string UserName { get; set; }
        public ParameterValues ScriptParams { get; set; }

        /// <summary>
        /// The base constructor receives scriptParams, replaced by a fresh object when it or its Values list is null.
        /// </summary>
        public InvokeParameterAdvancedOptionsScript(string scriptPath, ParameterValues scriptParams, IConnectionData connectionData, string subscriptionId, string userName, string scriptsBaseDir)
            : base(subscriptionId, connectionData, scriptParams = (scriptParams != null && scriptParams.Values != null ? scriptParams : new ParameterValues()))
        {
            _scriptPath = scriptPath;
            // An empty or null base directory falls back to the inherited ScriptsBaseDir value,
            // which this class does not override.
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;
            // scriptParams here is the value already rebound in the base call. So when this branch
            // runs, ScriptParams is the very object the base constructor filled with connection
            // properties.
            if (scriptParams != null && scriptParams.Values != null)
            {
                ScriptParams = scriptParams;
            }
            else
            {
                ScriptParams = new ParameterValues();
            }
            UserName = userName;
            this.IsAutoGenerateParamVariables = true;
        }

        public bool IsScriptFileExist
        {
            get
            {
                // Checks the same base directory and path that GetScriptText later reads.
                return Utils.IsScriptFileExist(_scriptsBaseDir, _scriptPath);
            }
        }

        protected override IEnumerable<string> GetScriptText()
        {
            string scriptPath = _scriptPath;
            // Reads by full path under _scriptsBaseDir, without the lookup folders and namespace
            // that ConnectionScriptCommand can use instead.
            IEnumerable<string> scriptTextLines = Utils.GetScriptFileByFullPath(
                _scriptsBaseDir,
                scriptPath,
                true);

            // The first line is a PowerShell block comment naming the script; for example, the
            // path Foo\Bar.ps1 gives "<#  Foo\Bar.ps1  #>", so the generated text shows its
            // source.
            List<string> lines = new List<string>
            {
                string.Format("<#  {0}  #>", scriptPath)
            };
            lines.AddRange(scriptTextLines);
            return lines;
        }
    }
    public class ParameterValidationScriptResult : ScriptResult<ScriptParameterValidationDetails>
    {
    }
    public class ScriptParameterValidationDetails
    {
        public bool IsValid { get; set; }
    }
    public class ParameterDataSourceScriptResult : ScriptResult<ScriptParameterDetails>
    {
    }
    /// <summary>
    /// Describes one script parameter for a data-source script: its name, its default value and the
    /// options offered for it.
    /// </summary>
    public class ScriptParameterDetails
    {
        public string Name { get; set; }
        public string DefaultValue { get; set; }
        public List<OptionValue> OptionValues { get; set; }
    }
    public abstract class ConnectionScriptBase : FileBasedScript
    {
        public string SubscriptionId { get; set; }
        /// <summary>
        /// These relative folders are returned as ScriptLookupPaths, in this order, for lookups by
        /// name. The last entry is empty and adds no subfolder.
        /// </summary>
        private static readonly string[] lookupPaths = new string[]
        {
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
                // Computed on every read from ConnectionType, so reading it throws for any
                // connection type outside the five handled cases.
                return GetScriptNameSpace();
            }
        }

        public int PlatformConnectionId { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// When pc is null, only SubscriptionId is set and paramValues is left untouched, so
        /// PlatformConnectionId stays 0 and ConnectionType keeps its default value.
        /// </summary>
        protected ConnectionScriptBase(string subscriptionId, IConnectionData pc, ParameterValues paramValues)
        {
            this.SubscriptionId = subscriptionId;
            if (pc == null) return;
            this.PlatformConnectionId = pc.ConnectionId;
            this.ConnectionType = pc.ConnectionType;
            // Stays empty for Custom and for any type the switch does not list, so FillProperties
            // then adds nothing.
            Dictionary<string, string> connectionPropsDict = new Dictionary<string, string>();

            // The VSphere and Azure cases each store their credential as a script variable and
            // remove that key from the flattened dictionary, so it is not also passed as a String
            // parameter.
            switch (ConnectionType)
            {
                case ConnectionTypeEnum.VSphere:
                    var vsInfo = VSphereConnectionInfoForScript.CreateFrom(new VSphereConnectionInfo(pc));
                    this.ScriptVariables.Add("VIServerCred", vsInfo.VIServerCred);
                    connectionPropsDict = ObjectParser.GetPropertiesAsDict(vsInfo);
                    connectionPropsDict.Remove("VIServerCred");
                    break;

                case ConnectionTypeEnum.Azure:
                    var azInfo = AzureConnectionInfoForScript.CreateFrom(new AzureConnection(pc));
                    this.ScriptVariables.Add("ServerCred", azInfo.ServerCred);
                    connectionPropsDict = ObjectParser.GetPropertiesAsDict(azInfo);
                    connectionPropsDict.Remove("ServerCred");
                    break;

                case ConnectionTypeEnum.Spf:
                    var spfInfo = SystemCenterConnectionInfoForScript.CreateFrom(new SpfVmCloudConnection(pc));
                    this.ScriptVariables.Add("ServerCred", spfInfo.ServerCred);
                    this.ScriptVariables.Add("SpfServerCred", spfInfo.SfpServerCred);
                    connectionPropsDict = ObjectParser.GetPropertiesAsDict(spfInfo);
                    connectionPropsDict.Remove("ServerCred");
                    connectionPropsDict.Remove("SpfServerCred");
                    break;

                // For Aws, the access key id and secret go in as variables taken straight from the
                // connection, and no key is removed from the flattened AwsConnectionInfoForScript
                // dictionary.
                case ConnectionTypeEnum.Aws:
                    var platConnAws = new SelbeLix.WAP.VConnect.DataContracts.Aws.AwsConnection(pc);
                    var awsInfo = AwsConnectionInfoForScript.CreateFrom(platConnAws);
                    this.ScriptVariables.Add("AwsAccessKeyId", platConnAws.AwsAccessKeyId);
                    this.ScriptVariables.Add("AwsSecretAccessKey", platConnAws.AwsSecretAccessKey);
                    connectionPropsDict = ObjectParser.GetPropertiesAsDict(awsInfo);
                    break;

                // Custom connections supply ready-made ParamVal entries, which are appended as
                // they are; paramValues and its Values list must be non-null here.
                case ConnectionTypeEnum.Custom:
                    List<ParamVal> parameter = new SelbeLix.WAP.VConnect.DataContracts.CustomConnection.CustomConnectionIn(pc).Parameters;
                    paramValues.Values.AddRange(parameter);
                    break;
            }

            // Runs after the switch for every non-null pc, so connection values come after
            // whatever the caller already put in paramValues. Whenever the dictionary has entries,
            // paramValues.Values must be non-null.
            this.FillProperties(connectionPropsDict, paramValues);
        }

        /// <summary>
        /// Appends each entry as a ParamVal with Type "String" and does not check for an existing
        /// value of the same name; for example, DefaultLocation = westus becomes Name
        /// DefaultLocation, Value westus.
        /// </summary>
        private void FillProperties(Dictionary<string, string> connectionPropsDict, ParameterValues paramValues)
        {
            foreach (var x in connectionPropsDict)
            {
                paramValues.Values.Add(new ParamVal { Name = x.Key, Type = "String", Value = x.Value });
            }
        }
        /// <summary>
        /// Joins a fixed prefix with a per-type suffix; for Azure the result is
        /// SelbeLix.WAP.VConnect.ScriptExtensions.Azure.Scriptlets. Any other connection type
        /// throws SelbeLixOpError.
        /// </summary>
        private string GetScriptNameSpace()
        {
            switch (ConnectionType)
            {
                case ConnectionTypeEnum.VSphere:
                    return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "VMware.Scriptlets");
                case ConnectionTypeEnum.Spf:
                    return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "SpfVmCloud.Scriptlets");
                case ConnectionTypeEnum.Azure:
                    return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "Azure.Scriptlets");
                case ConnectionTypeEnum.Aws:
                    return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "Aws.Scriptlets");
                case ConnectionTypeEnum.Custom:
                    return string.Format("{0}.{1}", "SelbeLix.WAP.VConnect.ScriptExtensions", "Custom.Scriptlets");

                default:
                    throw new SelbeLixOpError("Invalid Connection Type");
            }
        }
    }

    /// <summary>
    /// Runs either a named script file or, when no file name is given, the first script asset
    /// against a connection.
    /// </summary>
    public class ConnectionScriptCommand : ConnectionScriptBase
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;
        private readonly bool _isGetScriptByFullPath;

        public ParameterValues ParamValues { get; set; }

        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }

        /// <summary>
        /// The base constructor runs first, so connection parameters are already in paramValues
        /// before the caller's scriptVariables are added. The credential variables are likewise
        /// already in ScriptVariables at that point.
        /// </summary>
        public ConnectionScriptCommand(
            string subscriptionId,
            IConnectionData connectionData,
            ParameterValues paramValues,
            string scriptFileName,
            string scriptsBaseDir,
            Dictionary<string, string> scriptAssets = null,
            Dictionary<string, Object> scriptVariables = null,
            bool isAsyncCallback = false, string asyncStateJson = null, bool isGetScriptByFullPath = true) : base(subscriptionId, connectionData, paramValues)
        {
            this._scriptPath = scriptFileName;
            this._scriptsBaseDir = scriptsBaseDir;
            this._isGetScriptByFullPath = isGetScriptByFullPath;
            // GetScriptText reads ScriptAssets only when the script file name is empty.
            this.ScriptAssets = scriptAssets;

            if (scriptVariables != null)
            {
                foreach (var x in scriptVariables)
                {
                    this.ScriptVariables.Add(x.Key, x.Value);
                }
            }

            this.IsAsyncCallback = isAsyncCallback;
            // AsyncStateJson is sanitized only when non-empty; otherwise it stays null.
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                this.AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }

            // This is the same object the base constructor appended connection properties to.
            ParamValues = paramValues;
            this.IsAutoGenerateParamVariables = true;
        }


        protected override string ScriptFile
        {
            get
            {
                // Returns a fixed name whatever file name was passed to the constructor;
                // GetScriptText reads _scriptPath instead.
                return "ConnectionScriptCommand.ps1";
            }
        }

        protected override string ScriptsBaseDir
        {
            get
            {
                // An empty or null directory falls back to the application domain's base
                // directory, and the check runs on every read.
                if (!string.IsNullOrEmpty(_scriptsBaseDir))
                {
                    return _scriptsBaseDir;
                }
                else
                {
                    return AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }

        public bool IsScriptFileExist
        {
            get
            {
                // An empty file name means the script comes from ScriptAssets, so there is no file
                // to check.
                if (string.IsNullOrEmpty(_scriptPath))
                {
                    return false;
                }

                return Utils.IsScriptFileExist(ScriptsBaseDir, _scriptPath);
            }
        }

        protected override IEnumerable<string> GetScriptText()
        {
            if (string.IsNullOrEmpty(_scriptPath))
            {
                // Takes the lines of the first asset only.
                return GetScriptAssestsLine();
            }

            IEnumerable<string> scriptTextLines;
            string scriptPath;
            // In full-path mode, _scriptPath is read under ScriptsBaseDir directly. Otherwise the
            // file is looked up using ScriptLookupPaths, ScriptNamespace and the runtime type's
            // assembly, and the resolved path comes back through scriptPath.
            if (_isGetScriptByFullPath)
            {
                scriptPath = _scriptPath;
                scriptTextLines = Utils.GetScriptFileByFullPath(
                    ScriptsBaseDir,
                    scriptPath,
                    true);
            }
            else
            {
                scriptTextLines = Utils.GetScriptFile(
                    this._scriptPath,
                    ScriptsBaseDir,
                    ScriptLookupPaths,
                    ScriptNamespace,
                    this.GetType().Assembly,
                    out scriptPath,
                    this.IsSkipIfFileNotExist);
            }

            // The header names the resolved path, which in lookup mode can differ from the name
            // passed in.
            List<string> lines = new List<string>
            {
                string.Format("<#  {0}  #>", scriptPath)
            };
            lines.AddRange(scriptTextLines);
            return lines;
        }

        protected IEnumerable<string> GetScriptAssestsLine()
        {
            // Returns only the value of the first pair produced from ScriptAssets; First throws
            // InvalidOperationException when there is none.
            return GetScriptAssetLines(ScriptAssets).First().Value;
        }
    }

    public class SPFVmHostDetails
    {
        public string Name { get; set; }
        public int CpuCount { get; set; }
    }
    public class AttachVmSubnetResult : ScriptResult<AttachVmSubnetResultDetails>
    {
    }
    public class SpfVmHostResult : ScriptResult<List<SPFVmHostDetails>>
    {
    }
    public class SpfVmsCustomPropertiesResult : ScriptResult<List<VMCustomPropertiesInfo>>
    {
    }
    /// <summary>
    /// Runs a named SPF VM cloud script file with template parameters.
    /// </summary>
    public class SpfVmCloudResourceScriptCommand : SpfVmCloudResourceOperationBase
    {
        private readonly string _scriptFileName;
        public ParameterValues TemplateParams { get; set; }
        public bool IsAsyncCallback { get; set; }
        public string AsyncStateJson { get; set; }

        /// <summary>
        /// Passes null for the base constructor's last two arguments, which
        /// ExecuteSpfVmCloudCustomCommand fills with userName and vmId.
        /// </summary>
        public SpfVmCloudResourceScriptCommand(
            string subscriptionId,
            string resourceGroupName,
            string location,
            SpfVmCloudConnection c,
            string resourceName,
            string resourceType,
            ParameterValues templateParams, 
            string scriptFileName, bool isAsyncCallback = false, string asyncStateJson = null) : base(subscriptionId, c, resourceName, resourceType, null, null)
        {
            this._scriptFileName = scriptFileName;
            this.IsAsyncCallback = isAsyncCallback;
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                this.AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }
            // Stored as given, even when null.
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
    /// <summary>
    /// Runs a script file by full path against one SPF resource, passing userName and vmId to the
    /// base.
    /// </summary>
    public class ExecuteSpfVmCloudCustomCommand : SpfVmCloudResourceOperationBase
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;
        public ParameterValues CommandParams { get; set; }

        /// <summary>
        /// Wraps the raw connection data in an SpfVmCloudConnection before the base constructor
        /// receives it.
        /// </summary>
        public ExecuteSpfVmCloudCustomCommand(
            string subscriptionId,
            string userName,
            IConnectionData c,
            string resourceName,
            string vmId,
            string resourceType,
            string scriptPath, ParameterValues commandParams, string scriptsBaseDir)
            : base(
                subscriptionId,
                new SpfVmCloudConnection(c),
                resourceName,
                resourceType, userName, vmId)
        {
            _scriptPath = scriptPath;
            // An empty or null base directory falls back to the inherited ScriptsBaseDir value.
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
}
