namespace SelbeLix.AzureStack.Billing.Resources.Service {
    /// <summary>
    ///   Provides localized strings for error messages.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelbeLix.AzureStack.Billing.Resources.Service.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BaseEndpointNotConfigured {
            get {
                return ResourceManager.GetString("BaseEndpointNotConfigured", resourceCulture);
            }
        }
        
        public static string CannotCreateSubscription {
            get {
                return ResourceManager.GetString("CannotCreateSubscription", resourceCulture);
            }
        }
        
        public static string CannotDeleteExistingQuota {
            get {
                return ResourceManager.GetString("CannotDeleteExistingQuota", resourceCulture);
            }
        }
        
        public static string CannotDeleteGroup {
            get {
                return ResourceManager.GetString("CannotDeleteGroup", resourceCulture);
            }
        }
        
        public static string CannotDeleteOffer {
            get {
                return ResourceManager.GetString("CannotDeleteOffer", resourceCulture);
            }
        }
        
        public static string CannotUpdateDBSize {
            get {
                return ResourceManager.GetString("CannotUpdateDBSize", resourceCulture);
            }
        }
        
        public static string ConfigurationInfoNotFound {
            get {
                return ResourceManager.GetString("ConfigurationInfoNotFound", resourceCulture);
            }
        }
        
        public static string ContainedDatabasePartiallyCreated {
            get {
                return ResourceManager.GetString("ContainedDatabasePartiallyCreated", resourceCulture);
            }
        }
        
        public static string ContainedDatabasePartiallyDeleted {
            get {
                return ResourceManager.GetString("ContainedDatabasePartiallyDeleted", resourceCulture);
            }
        }
        
        public static string CreateDatabaseWithServerFailed {
            get {
                return ResourceManager.GetString("CreateDatabaseWithServerFailed", resourceCulture);
            }
        }
        
        public static string DatabaseCreationFailure {
            get {
                return ResourceManager.GetString("DatabaseCreationFailure", resourceCulture);
            }
        }
        
        public static string DatabaseDeletionFailure {
            get {
                return ResourceManager.GetString("DatabaseDeletionFailure", resourceCulture);
            }
        }
        
        public static string DatabasesUsingEditions {
            get {
                return ResourceManager.GetString("DatabasesUsingEditions", resourceCulture);
            }
        }
        
        public static string DatabasesUsingQuotas {
            get {
                return ResourceManager.GetString("DatabasesUsingQuotas", resourceCulture);
            }
        }
        
        public static string DBQuotaNotAvailable {
            get {
                return ResourceManager.GetString("DBQuotaNotAvailable", resourceCulture);
            }
        }
        
        public static string DBSizeBaseLimitReached {
            get {
                return ResourceManager.GetString("DBSizeBaseLimitReached", resourceCulture);
            }
        }
        
        public static string DBSizeLimitReached {
            get {
                return ResourceManager.GetString("DBSizeLimitReached", resourceCulture);
            }
        }
        
        public static string DBSizeUpdateConflict {
            get {
                return ResourceManager.GetString("DBSizeUpdateConflict", resourceCulture);
            }
        }
        
        public static string DefaultQuotaNotFound {
            get {
                return ResourceManager.GetString("DefaultQuotaNotFound", resourceCulture);
            }
        }
        
        public static string DuplicateAdminLogin {
            get {
                return ResourceManager.GetString("DuplicateAdminLogin", resourceCulture);
            }
        }
        
        public static string DuplicateAdminLoginOrDatabaseName {
            get {
                return ResourceManager.GetString("DuplicateAdminLoginOrDatabaseName", resourceCulture);
            }
        }
        
        public static string DuplicateDatabaseName {
            get {
                return ResourceManager.GetString("DuplicateDatabaseName", resourceCulture);
            }
        }
        
        public static string DuplicateEditionId {
            get {
                return ResourceManager.GetString("DuplicateEditionId", resourceCulture);
            }
        }
        
        public static string DuplicateEditionName {
            get {
                return ResourceManager.GetString("DuplicateEditionName", resourceCulture);
            }
        }
        
        public static string DuplicateGroupName {
            get {
                return ResourceManager.GetString("DuplicateGroupName", resourceCulture);
            }
        }
        
        public static string DuplicateHostingServerName {
            get {
                return ResourceManager.GetString("DuplicateHostingServerName", resourceCulture);
            }
        }
        
        public static string DuplicateOfferName {
            get {
                return ResourceManager.GetString("DuplicateOfferName", resourceCulture);
            }
        }
        
        public static string DuplicateResource {
            get {
                return ResourceManager.GetString("DuplicateResource", resourceCulture);
            }
        }
        
        public static string EditionValueNotLargeEnough {
            get {
                return ResourceManager.GetString("EditionValueNotLargeEnough", resourceCulture);
            }
        }
        
        public static string EditionValueNotValidInteger {
            get {
                return ResourceManager.GetString("EditionValueNotValidInteger", resourceCulture);
            }
        }
        
        public static string EmptyAdminLogin {
            get {
                return ResourceManager.GetString("EmptyAdminLogin", resourceCulture);
            }
        }
        
        public static string EmptyDatabaseName {
            get {
                return ResourceManager.GetString("EmptyDatabaseName", resourceCulture);
            }
        }
        
        public static string EmptyFriendlyName {
            get {
                return ResourceManager.GetString("EmptyFriendlyName", resourceCulture);
            }
        }
        
        public static string EmptyServerName {
            get {
                return ResourceManager.GetString("EmptyServerName", resourceCulture);
            }
        }
        
        public static string FailedToRetrieveUsageFromServer {
            get {
                return ResourceManager.GetString("FailedToRetrieveUsageFromServer", resourceCulture);
            }
        }
        
        public static string ForbiddenSubscription {
            get {
                return ResourceManager.GetString("ForbiddenSubscription", resourceCulture);
            }
        }
        
        public static string HostingServerInUse {
            get {
                return ResourceManager.GetString("HostingServerInUse", resourceCulture);
            }
        }
        
        public static string HostingServerIsAListener {
            get {
                return ResourceManager.GetString("HostingServerIsAListener", resourceCulture);
            }
        }
        
        public static string HostingServerIsNotAListener {
            get {
                return ResourceManager.GetString("HostingServerIsNotAListener", resourceCulture);
            }
        }
        
        public static string HostingServerNotAccessible {
            get {
                return ResourceManager.GetString("HostingServerNotAccessible", resourceCulture);
            }
        }
        
        public static string HostingServerOutOfSpace {
            get {
                return ResourceManager.GetString("HostingServerOutOfSpace", resourceCulture);
            }
        }
        
        public static string IncompatibleGroupWithHostingServer {
            get {
                return ResourceManager.GetString("IncompatibleGroupWithHostingServer", resourceCulture);
            }
        }
        
        public static string IncompatibleGroupWithListener {
            get {
                return ResourceManager.GetString("IncompatibleGroupWithListener", resourceCulture);
            }
        }
        
        public static string IncompleteDisableSubscriptionOperation {
            get {
                return ResourceManager.GetString("IncompleteDisableSubscriptionOperation", resourceCulture);
            }
        }
        
        public static string IncompleteEnableSubscriptionOperation {
            get {
                return ResourceManager.GetString("IncompleteEnableSubscriptionOperation", resourceCulture);
            }
        }
        
        public static string InternalServerError {
            get {
                return ResourceManager.GetString("InternalServerError", resourceCulture);
            }
        }
        
        public static string InvalidAddonGroup {
            get {
                return ResourceManager.GetString("InvalidAddonGroup", resourceCulture);
            }
        }
        
        public static string InvalidAddonQuota {
            get {
                return ResourceManager.GetString("InvalidAddonQuota", resourceCulture);
            }
        }
        
        public static string InvalidAdminLogin {
            get {
                return ResourceManager.GetString("InvalidAdminLogin", resourceCulture);
            }
        }
        
        public static string InvalidAdminLogin_TooLong {
            get {
                return ResourceManager.GetString("InvalidAdminLogin_TooLong", resourceCulture);
            }
        }
        
        public static string InvalidAdminLogon_ReservedKeyword {
            get {
                return ResourceManager.GetString("InvalidAdminLogon_ReservedKeyword", resourceCulture);
            }
        }
        
        public static string InvalidAdminSubscription {
            get {
                return ResourceManager.GetString("InvalidAdminSubscription", resourceCulture);
            }
        }
        
        public static string InvalidAdminSubscriptionState {
            get {
                return ResourceManager.GetString("InvalidAdminSubscriptionState", resourceCulture);
            }
        }
        
        public static string InvalidArgument {
            get {
                return ResourceManager.GetString("InvalidArgument", resourceCulture);
            }
        }
        
        public static string InvalidBatchSize {
            get {
                return ResourceManager.GetString("InvalidBatchSize", resourceCulture);
            }
        }
        
        public static string InvalidCharactersHostingServerName {
            get {
                return ResourceManager.GetString("InvalidCharactersHostingServerName", resourceCulture);
            }
        }
        
        public static string InvalidCollation {
            get {
                return ResourceManager.GetString("InvalidCollation", resourceCulture);
            }
        }
        
        public static string InvalidConfigurationOperation {
            get {
                return ResourceManager.GetString("InvalidConfigurationOperation", resourceCulture);
            }
        }
        
        public static string InvalidConnectionString {
            get {
                return ResourceManager.GetString("InvalidConnectionString", resourceCulture);
            }
        }
        
        public static string InvalidConnectionStringFormat {
            get {
                return ResourceManager.GetString("InvalidConnectionStringFormat", resourceCulture);
            }
        }
        
        public static string InvalidContentType {
            get {
                return ResourceManager.GetString("InvalidContentType", resourceCulture);
            }
        }
        
        public static string InvalidDatabaseName_ReservedKeyword {
            get {
                return ResourceManager.GetString("InvalidDatabaseName_ReservedKeyword", resourceCulture);
            }
        }
        
        public static string InvalidDatabaseName_TooLong {
            get {
                return ResourceManager.GetString("InvalidDatabaseName_TooLong", resourceCulture);
            }
        }
        
        public static string InvalidDBName {
            get {
                return ResourceManager.GetString("InvalidDBName", resourceCulture);
            }
        }
        
        public static string InvalidEdition {
            get {
                return ResourceManager.GetString("InvalidEdition", resourceCulture);
            }
        }
        
        public static string InvalidEncryptionAlgorithm {
            get {
                return ResourceManager.GetString("InvalidEncryptionAlgorithm", resourceCulture);
            }
        }
        
        public static string InvalidEntityType {
            get {
                return ResourceManager.GetString("InvalidEntityType", resourceCulture);
            }
        }
        
        public static string InvalidEventState {
            get {
                return ResourceManager.GetString("InvalidEventState", resourceCulture);
            }
        }
        
        public static string InvalidFileShare {
            get {
                return ResourceManager.GetString("InvalidFileShare", resourceCulture);
            }
        }
        
        public static string InvalidFileShareFormat {
            get {
                return ResourceManager.GetString("InvalidFileShareFormat", resourceCulture);
            }
        }
        
        public static string InvalidGroupInQuota {
            get {
                return ResourceManager.GetString("InvalidGroupInQuota", resourceCulture);
            }
        }
        
        public static string InvalidGroupName {
            get {
                return ResourceManager.GetString("InvalidGroupName", resourceCulture);
            }
        }
        
        public static string InvalidHeaderValue {
            get {
                return ResourceManager.GetString("InvalidHeaderValue", resourceCulture);
            }
        }
        
        public static string InvalidHostingServerId {
            get {
                return ResourceManager.GetString("InvalidHostingServerId", resourceCulture);
            }
        }
        
        public static string InvalidHostingServerMetricsQueryParameters {
            get {
                return ResourceManager.GetString("InvalidHostingServerMetricsQueryParameters", resourceCulture);
            }
        }
        
        public static string InvalidHostingServerRequest {
            get {
                return ResourceManager.GetString("InvalidHostingServerRequest", resourceCulture);
            }
        }
        
        public static string InvalidHostingServerSize {
            get {
                return ResourceManager.GetString("InvalidHostingServerSize", resourceCulture);
            }
        }
        
        public static string InvalidLastId {
            get {
                return ResourceManager.GetString("InvalidLastId", resourceCulture);
            }
        }
        
        public static string InvalidMaxSize {
            get {
                return ResourceManager.GetString("InvalidMaxSize", resourceCulture);
            }
        }
        
        public static string InvalidMaxSizeForBaseSize {
            get {
                return ResourceManager.GetString("InvalidMaxSizeForBaseSize", resourceCulture);
            }
        }
        
        public static string InvalidPasswordCharacters {
            get {
                return ResourceManager.GetString("InvalidPasswordCharacters", resourceCulture);
            }
        }
        
        public static string InvalidPasswordComplexity {
            get {
                return ResourceManager.GetString("InvalidPasswordComplexity", resourceCulture);
            }
        }
        
        public static string InvalidPasswordLong {
            get {
                return ResourceManager.GetString("InvalidPasswordLong", resourceCulture);
            }
        }
        
        public static string InvalidPasswordShort {
            get {
                return ResourceManager.GetString("InvalidPasswordShort", resourceCulture);
            }
        }
        
        public static string InvalidPortInHostingServerName {
            get {
                return ResourceManager.GetString("InvalidPortInHostingServerName", resourceCulture);
            }
        }
        
        public static string InvalidQuota {
            get {
                return ResourceManager.GetString("InvalidQuota", resourceCulture);
            }
        }
        
        public static string InvalidQuotaValueType {
            get {
                return ResourceManager.GetString("InvalidQuotaValueType", resourceCulture);
            }
        }
        
        public static string InvalidResourceGroupFormat {
            get {
                return ResourceManager.GetString("InvalidResourceGroupFormat", resourceCulture);
            }
        }
        
        public static string InvalidSchema {
            get {
                return ResourceManager.GetString("InvalidSchema", resourceCulture);
            }
        }
        
        public static string InvalidServerGroupId {
            get {
                return ResourceManager.GetString("InvalidServerGroupId", resourceCulture);
            }
        }
        
        public static string InvalidServerName {
            get {
                return ResourceManager.GetString("InvalidServerName", resourceCulture);
            }
        }
        
        public static string InvalidSqlRpPasswordConfig {
            get {
                return ResourceManager.GetString("InvalidSqlRpPasswordConfig", resourceCulture);
            }
        }
        
        public static string InvalidSubscriptionFormat {
            get {
                return ResourceManager.GetString("InvalidSubscriptionFormat", resourceCulture);
            }
        }
        
        public static string InvalidUpdateQuotaBatch {
            get {
                return ResourceManager.GetString("InvalidUpdateQuotaBatch", resourceCulture);
            }
        }
        
        public static string MissingBasePlanQuota {
            get {
                return ResourceManager.GetString("MissingBasePlanQuota", resourceCulture);
            }
        }
        
        public static string MissingBasePlanQuotaWithSubsription {
            get {
                return ResourceManager.GetString("MissingBasePlanQuotaWithSubsription", resourceCulture);
            }
        }
        
        public static string MissingFileShareForGroup {
            get {
                return ResourceManager.GetString("MissingFileShareForGroup", resourceCulture);
            }
        }
        
        public static string MissingGroupInQuota {
            get {
                return ResourceManager.GetString("MissingGroupInQuota", resourceCulture);
            }
        }
        
        public static string MissingQuota {
            get {
                return ResourceManager.GetString("MissingQuota", resourceCulture);
            }
        }
        
        public static string MissingSubscriptions {
            get {
                return ResourceManager.GetString("MissingSubscriptions", resourceCulture);
            }
        }
        
        public static string NonExistentHostingServer {
            get {
                return ResourceManager.GetString("NonExistentHostingServer", resourceCulture);
            }
        }
        
        public static string NonExistentOffer {
            get {
                return ResourceManager.GetString("NonExistentOffer", resourceCulture);
            }
        }
        
        public static string NonExistentServer {
            get {
                return ResourceManager.GetString("NonExistentServer", resourceCulture);
            }
        }
        
        public static string NonExistentServerGroup {
            get {
                return ResourceManager.GetString("NonExistentServerGroup", resourceCulture);
            }
        }
        
        public static string NonExistentVirtualMachine {
            get {
                return ResourceManager.GetString("NonExistentVirtualMachine", resourceCulture);
            }
        }
        
        public static string NullOrEmptyDatabaseStatus {
            get {
                return ResourceManager.GetString("NullOrEmptyDatabaseStatus", resourceCulture);
            }
        }
        
        public static string NullOrEmptyHostingServerConnectionString {
            get {
                return ResourceManager.GetString("NullOrEmptyHostingServerConnectionString", resourceCulture);
            }
        }
        
        public static string NullOrEmptyHostingServerName {
            get {
                return ResourceManager.GetString("NullOrEmptyHostingServerName", resourceCulture);
            }
        }
        
        public static string NullOrEmptySubscriptionList {
            get {
                return ResourceManager.GetString("NullOrEmptySubscriptionList", resourceCulture);
            }
        }
        
        public static string NullSqlDatabase {
            get {
                return ResourceManager.GetString("NullSqlDatabase", resourceCulture);
            }
        }
        
        public static string ParameterCannotBeEmpty {
            get {
                return ResourceManager.GetString("ParameterCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string QuotaViolationDatabaseCount {
            get {
                return ResourceManager.GetString("QuotaViolationDatabaseCount", resourceCulture);
            }
        }
        
        public static string QuotaViolationDatabaseMaxSize {
            get {
                return ResourceManager.GetString("QuotaViolationDatabaseMaxSize", resourceCulture);
            }
        }
        
        public static string ServerCreationFailure {
            get {
                return ResourceManager.GetString("ServerCreationFailure", resourceCulture);
            }
        }
        
        public static string ServerGroupContainsDatabase {
            get {
                return ResourceManager.GetString("ServerGroupContainsDatabase", resourceCulture);
            }
        }
        
        public static string ServiceUnavailable {
            get {
                return ResourceManager.GetString("ServiceUnavailable", resourceCulture);
            }
        }
        
        public static string SubscriptionDisabled {
            get {
                return ResourceManager.GetString("SubscriptionDisabled", resourceCulture);
            }
        }
        
        public static string SubscriptionDisabledForUpdate {
            get {
                return ResourceManager.GetString("SubscriptionDisabledForUpdate", resourceCulture);
            }
        }
        
        public static string SubscriptionNotFound {
            get {
                return ResourceManager.GetString("SubscriptionNotFound", resourceCulture);
            }
        }
        
        public static string SubscriptionNotReady {
            get {
                return ResourceManager.GetString("SubscriptionNotReady", resourceCulture);
            }
        }
        
        public static string SubscriptionRequestMismatch {
            get {
                return ResourceManager.GetString("SubscriptionRequestMismatch", resourceCulture);
            }
        }
        
        public static string UnexpectedExceptionTooManyResources {
            get {
                return ResourceManager.GetString("UnexpectedExceptionTooManyResources", resourceCulture);
            }
        }
        
        public static string UnsupportedResource {
            get {
                return ResourceManager.GetString("UnsupportedResource", resourceCulture);
            }
        }
        
        public static string UnsupportedResourceType {
            get {
                return ResourceManager.GetString("UnsupportedResourceType", resourceCulture);
            }
        }
        
        public static string UnsupportedSqlVersion {
            get {
                return ResourceManager.GetString("UnsupportedSqlVersion", resourceCulture);
            }
        }
    }
}
