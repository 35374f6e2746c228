/*
 * Holds the billing provider's fixed names and values: namespaces and extension names, resource
 * type names, default quota values, string error codes, quota keys, storage table and queue names,
 * regular expression patterns and hosting-server metric names. The only member with data beyond
 * plain constants is a private map from UsageMeteredResourceType to meter definitions, which is
 * handed out as a copy through MeteredResourceIds. The regex patterns are anchored with ^ and $,
 * and the Contains patterns use a lookahead, so each one tests a whole string for at least one
 * character of its class. ContainsNonAlphaNumeric covers space and every printable ASCII
 * punctuation mark.
 */
using System.Collections.Generic;
using SelbeLix.AzureStack.Billing.RP.Contracts;
using Microsoft.AzureStack.ResourceProvider.Contracts;
using Microsoft.Azure.ResourceProvider.Contracts;

namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    public static class Constants
    {
        /// <summary>
        /// ResourceServerVirtualMachineType is built from this value at compile time, so changing
        /// it also changes that resource type name.
        /// </summary>
        public const string BillingNamespace = "SelbeLix.Billing";

        public const string BillingAdminNamespace = "SelbeLix.Billing.Admin";

        public const string BillingAdminExtensionName = "SelbeLixBillingAdminExtension";

        public const string BillingTenantExtensionName = "SelbeLixBillingTenantExtension";

        public const string LocationType = "locations";

        public const string QuotaType = "quotas";

        public const int ResourceGroupNameMaxLength = 128;

        /// <summary>
        /// Holds exactly two entries, one for each metered type listed. Indexing the map with any
        /// other UsageMeteredResourceType value throws KeyNotFoundException, so a new enum member
        /// needs an entry here. Each MeterId is a fixed GUID string, and the two description fields
        /// carry the same text.
        /// </summary>
        private static readonly Dictionary<UsageMeteredResourceType, UsageMeterDefinition> MeteredResourceIdList = new Dictionary<UsageMeteredResourceType, UsageMeterDefinition>
        {
            {
                UsageMeteredResourceType.UsageTotalProvisionedSpace,
                new UsageMeterDefinition
                {
                    MeterId = "3C257D47-2438-4F4B-8196-8C4C80C193C6",
                    Description = new LocalizableString { Value = "SQL Server Provisioned Space", LocalizedValue = "SQL Server Provisioned Space" },
                }
            },
            {
                UsageMeteredResourceType.UsageTotalConsumedSpace,
                new UsageMeterDefinition
                {
                    MeterId = "4E73C46E-CF77-4EF8-8B16-B74EFD85454F",
                    Description = new LocalizableString { Value = "SQL Server Consumed Space", LocalizedValue = "SQL Server Consumed Space" },
                }
            },
        };


        public static Dictionary<UsageMeteredResourceType, UsageMeterDefinition> MeteredResourceIds
        { 
            // Builds a new Dictionary from the private map on every call, so callers that add or
            // remove entries leave MeteredResourceIdList unchanged. Two calls never return the
            // same dictionary instance.
            get { return new Dictionary<UsageMeteredResourceType, UsageMeterDefinition>(MeteredResourceIdList); } 
        }

        // SQL as a Service Resource Provider constants

        // Defines Constants for Always On Replicas
        public enum AlwaysOnReplicas
        {
            /// <summary>
            /// The values are set explicitly, so casting between the enum and an int stays stable
            /// even if the members are reordered.
            /// </summary>
            Primary = 0,
            Secondary = 1,
        }

        /// <summary>
        /// Default quota values. ResourceSizeValue and TotalSpace share the same number, and the
        /// constants themselves state no unit.
        /// </summary>
        public static class DefaultQuotaValues
        {
            public const string DefaultSqlEditionName = "Web";

            public const string AdminSqlEditionName = "AdminQuota";

            public const int ResourceSizeValue = 102400;

            public const int TotalSpace = 102400;

            public const int ResourceCountValue = 10;

            public const int BaseDatabaseSize = 16;
        }

        // Error codes
        public static class ErrorCodes
        {
            /// <summary>
            /// Codes are kept as strings. ResourceProviderExceptionFilterAttribute sends
            /// ServiceUnavailable for a timeout, and NetworkUtilities.GetListenerHostname uses
            /// BadRequest when the server name is empty.
            /// </summary>
            public const string ServiceUnavailable = "40642";

            public const string BadRequest = "40645";

            public const string InvalidPasswordShort = "40630";

            public const string InvalidPasswordLong = "40631";

            public const string InvalidPasswordComplexity = "40632";

            public const string InvalidSubscriptionFormat = "40633";

            public const string SubscriptionNotFound = "40638";

            /// <summary>
            /// Unlike the digit codes around it, this code is the text "Not Found".
            /// </summary>
            public const string ResourceNotFound = "Not Found";

            public const string InvalidSchema = "40639";

            public const string InternalServerError = "40640";

            public const string InvalidHeaderValue = "40643";

            public const string ForbiddenSubscription = "40644";

            public const string InvalidContentType = "40641";

            public const string SubscriptionNotReady = "40651";
            
            public const string SubscriptionDisabled = "40651";

            public const string SubscriptionOverQuota = "40652";

            public const string UnsupportedResourceType = "40660";

            public const string InvalidAdminLogon = "15006";
        }

        /// <summary>
        /// Key names for quota entries. ResourceSize and ResourceCount match the names of the
        /// ResourceSizeValue and ResourceCountValue defaults, but nothing here links them.
        /// </summary>
        public static class QuotaKeys
        {
            public const string Editions = "Editions";

            public const string ResourceSize = "ResourceSize";

            public const string ResourceCount = "ResourceCount";

            public const string AdditionalResourceCount = "AdditionalResourceCount";

            public const string AdditionalResourceSize = "AdditionalResourceSize";
        }

        // Resource types
        public const string ResourceServerVirtualMachineType = BillingNamespace + "/virtualmachine";

        // Table names
        public const string UsageStorageTableName = "sqlrpusagetable";

        // Queue names
        public const string UsageStorageQueueName = "sqlrpusagequeue";
        
        // Table names
        public const string UsageStorageErrorTableName = "sqlrpusageerrortable";

        // Queue names
        public const string UsageStorageErrorQueueName = "sqlrpusageerrorqueue";
        
        // Regex Constants
        public static class RegularExpressionConstants
        {
            // Alphanumeric, Unicode characters (International)
            public const string AlphaNumericAndInternational = @"^[a-zA-Z0-9\u007F-\uFFFF]+$";

            // Alphanumeric, Underscore
            public const string AlphaNumericAndUnderscore = @"^[a-zA-Z0-9_]+$";

            // Alphanumeric, Unicode characters (International), Underscore, Hyphen
            public const string AlphaNumericInternationalAndUnderscore = @"^[a-zA-Z0-9_\-\u007F-\uFFFF]+$";

            // Contains at least one UpperCharacter
            public const string ContainsUppercase = @"^(?=.*[A-Z]).*$";

            // Contains at least on LowerCharacter
            public const string ContainsLowercase = @"^(?=.*[a-z]).*$";

            // Contains at least one Digit
            public const string ContainsDigits = @"^(?=.*[0-9]).*$";

            // Contains at least one non-alphanumeric char
            public const string ContainsNonAlphaNumeric = @"^(?=.*[\u0020-\u002f\u003a-\u0040\u005b-\u0060\u007b-\u007e]).*$";

            // Contains at least one non ASCII character
            public const string ContainsNonASCIICharacters = @"^(?=.*[\u007F-\uFFFF]).*$";
        }

        // Hosting Server metric names
        public static class HostingServerMetricNames
        {
            /// <summary>
            /// Metric names are plain strings, and they are used with the time grain names below.
            /// </summary>
            public const string DatabaseCount = "DatabaseCount";

            public const string TotalAllottedSpace = "TotalAllottedSpace";
        }

        // Hosting Server metric time grains
        public static class HostingServerMetricTimeGrains
        {
            /// <summary>
            /// Time grains are text labels, not TimeSpan values.
            /// </summary>
            public const string Hour = "Hour";

            public const string FiveSeconds = "FiveSeconds";
        }
    }
}
