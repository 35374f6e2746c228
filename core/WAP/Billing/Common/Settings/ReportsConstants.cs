/*
 * Report keys and values held as string constants: the Reports element name, the maximum-count key
 * and its value, execution property names, and resource type names.
 */
using System.Xml.Serialization;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public static class ReportsConstants
    {
        #region Reports element
        public const  string Reports = "Reports";
        #endregion

        #region Report Count
        public const string ReportMaxCountKey = "ResourceUtilizationReportMaxCount";
        #endregion

        #region Report Execution Properties
        /// <summary>
        /// The network values include "PerSecond" even though the constant names omit it.
        /// </summary>
        public const string CrossDiskSizeAllocatedAverage = "CrossDiskSizeAllocated-Average";
        public const string NICKBSentAverage = "NICKBSentPerSecond-Average";
        public const string NICKBReceivedAverage = "NICKBReceivedPerSecond-Average";
        public const string AccountAdminLiveEmailId = "AccountAdminLiveEmailId";
        public const string Email = "Email";
        public const string VMName = "VMName";
        #endregion

        #region Report Max Count
        /// <summary>
        /// The maximum count is the string "50", so callers must parse it before using it as a
        /// number.
        /// </summary>
        public const string ReportMaxCountValue = "50";
        #endregion

        #region Resource Types
        public const string VirtualMachine = "VirtualMachine";
        public const string TotalAllottedSpaceMrp = "TotalAllottedSpace";
        public const string DbCountMrp = "DatabaseCount";
        public const string Database = "Database";
        public const string CSP = "CSP";
        /// <summary>
        /// The value is lower-case "core", unlike GroupConstants.Core, which is "Core".
        /// </summary>
        public const string Core = "core";
        public const string WapDb = "Microsoft.MgmtSvc.PortalConfigStore";
        public const string SqlServer = "Microsoft.MgmtSvc.SQLServer";

        #endregion
    }
}
