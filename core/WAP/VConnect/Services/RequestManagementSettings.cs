namespace SelbeLix.WAP.VConnect.Services
{
    /// <summary>
    /// Class RequestManagementSettings.
    /// </summary>
    public class RequestManagementSettings
    {
        /// <summary>
        /// The workflow host starts only when this is true and all three connection strings are
        /// non-empty. Otherwise it stays off until the settings change and the app restarts.
        /// </summary>
        private bool isRequestManagementWorkflowsEnabled;

        /// <summary>
        /// This and the next two strings are each required. An empty one stops the workflow host
        /// from starting, and the log records which ones were set.
        /// </summary>
        private string workflowStoreConnectionString;

        private string workflowTrackingConnectionString;

        private string requestManagementConnectionString;

        private string vconnectApiEndpoint;

        private string vconnectApiUserName;

        /// <summary>
        /// Holds a credential. The startup error log prints which values are set, never this value.
        /// </summary>
        private string vconnectApiSecret;

        /// <summary>
        /// Parsed as an ApprovalTierMapProviderEnum member name. A null or unknown name means
        /// Tier1.
        /// </summary>
        private string approvalTierMapProvider;

        /// <summary>
        /// Fields start out false or null. Values come from the app settings store, or are saved
        /// there as the initial values on first use.
        /// </summary>
        public RequestManagementSettings()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RequestManagementSettings"/> is IsRequestManagementWorkflows enabled.
        /// </summary>
        /// <value><c>true</c> if IsRequestManagementWorkflows enabled; otherwise, <c>false</c>.</value>
        public bool IsRequestManagementWorkflowsEnabled
        {
            get
            {
                return this.isRequestManagementWorkflowsEnabled;
            }

            set
            {
                this.isRequestManagementWorkflowsEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the work flow store connection string.
        /// </summary>
        /// <value>The work flow store connection string.</value>
        public string WorkflowStoreConnectionString
        {
            get
            {
                return this.workflowStoreConnectionString;
            }

            set
            {
                this.workflowStoreConnectionString = value;
            }
        }

        /// <summary>
        /// Gets or sets the work flow tracking connection string.
        /// </summary>
        /// <value>The work flow tracking connection string.</value>
        public string WorkflowTrackingConnectionString
        {
            get
            {
                return this.workflowTrackingConnectionString;
            }

            set
            {
                this.workflowTrackingConnectionString = value;
            }
        }

        /// <summary>
        /// Gets or sets the request management connection string.
        /// </summary>
        /// <value>The request management connection string.</value>
        public string RequestManagementConnectionString
        {
            get
            {
                return this.requestManagementConnectionString;
            }

            set
            {
                this.requestManagementConnectionString = value;
            }
        }

        public string VConnectApiEndpoint
        {
            get
            {
                return this.vconnectApiEndpoint;
            }

            set
            {
                this.vconnectApiEndpoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the value to  VConnect Api UserName.
        /// </summary>
        /// <value>VConnect Api User Name.</value>
        public string VConnectApiUserName
        {
            get
            {
                return this.vconnectApiUserName;
            }

            set
            {
                this.vconnectApiUserName = value;
            }
        }

        /// <summary>
        /// Gets or sets the secret.
        /// </summary>
        /// <value>The secret.</value>
        public string VConnectApiSecret
        {
            get
            {
                return this.vconnectApiSecret;
            }

            set
            {
                this.vconnectApiSecret = value;
            }
        }

        /// <summary>
        /// Gets or sets the approval tier map provider.
        /// </summary>
        /// <value>The approval tier map provider.</value>
        public string ApprovalTierMapProvider
        {
            get
            {
                return this.approvalTierMapProvider;
            }

            set
            {
                this.approvalTierMapProvider = value;
            }
        }
    }
}
