using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using System;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud
{
    /// <summary>
    /// Represents Spf Vm script command
    /// </summary>
    public class SpfVmScriptCommand : SpfVmCloudTenantOperationBase
    {
        private readonly string ScriptFileName;
        private readonly string _scriptsBaseDir;

        /// <summary>
        /// In/Out params
        /// </summary>
        public ParameterValues TemplateParams { get; set; }

        /// <summary>
        /// Whether the command is an async call back submit
        /// </summary>
        public bool IsAsyncCallback { get; set; }

        /// <summary>
        /// Gets or sets the Async state json.
        /// </summary>
        /// <value>The Async state json.</value>
        public string AsyncStateJson { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpfVmScriptCommand" /> class.
        /// </summary>
        /// <param name="hc">The SPF VM connection.</param>
        /// <param name="templateParams">In/Out params</param>
        /// <param name="isAsyncCallback">Whether the command is an async call back submit</param>
        /// <param name="scriptFileName">Name of the script file.</param>
        /// <param name="scriptsBaseDir">scripts base directory</param>
        /// <param name="asyncStateJson">The async state json.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="hostName">Name of the host (if required)</param>
        public SpfVmScriptCommand(string subscriptionId, SpfVmCloudConnection hc, ParameterValues templateParams, string scriptFileName, string scriptsBaseDir,
            bool isAsyncCallback = false, string asyncStateJson = null, string hostName = null) :
            base(subscriptionId, hc)
        {
            ScriptFileName = scriptFileName;
            _scriptsBaseDir = scriptsBaseDir;
            IsAsyncCallback = isAsyncCallback;

            // Null or empty state leaves AsyncStateJson null. Otherwise only the sanitized text is
            // stored, never the raw JSON.
            if (!string.IsNullOrEmpty(asyncStateJson))
            {
                // sanitize the text since some character (like - ") will cause parsing errors - converting the json
                AsyncStateJson = InputTextSanitizer.GetSanitizedText(asyncStateJson);
            }

            // TemplateParams is stored as given, including a null value.
            TemplateParams = templateParams;

            // The properties, including TemplateParams, become script variables by name.
            IsAutoGenerateParamVariables = true;
        }

        /// <summary>
        /// Gets the script file name.
        /// </summary>
        protected override string ScriptFile
        {
            get { return ScriptFileName; }
        }

        /// <summary>
        /// Gets the folder for scriptlets
        /// </summary>
        protected override string ScriptsBaseDir
        {
            get
            {
                // An empty or null base directory falls back to the application's base directory.
                if (!string.IsNullOrEmpty(_scriptsBaseDir))
                {
                    return _scriptsBaseDir;
                }

                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

    }
}
