/*
 * Holds string keys grouped by resource kind into nested static classes for websites, VMs, SQL
 * databases and IIS. The IIS class also holds a few platform and framework values. Each field is
 * const, so its value is copied into calling code at build time. Changing a value therefore
 * requires rebuilding every assembly that uses it.
 */
using System;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public static class DiscoveryConstants
    {
        public static class WapWebsites
        {
            /// <summary>
            /// The text differs from the field name, so code matching on the key must use
            /// "NumberOfWorkers".
            /// </summary>
            public const string NumOfWorkers = "NumberOfWorkers";

            public const string ComputeMode = "ComputeMode";

            public const string SiteMode = "SiteMode";

            public const string Sku = "Sku";
        }

        public static class VM
        {
            public const string CpuCores = "CpuCores";

            public const string MemoryMB = "MemoryMB";

            /// <summary>
            /// The text spells "OS" in capitals, unlike the field name, so case-sensitive
            /// comparisons must match it exactly.
            /// </summary>
            public const string OsDiskSizeMB = "OSDiskSizeMB";

            /// <summary>
            /// The key text is the shorter "NumDisks", not the field name.
            /// </summary>
            public const string NumberOfDisks = "NumDisks";

            public const string DisksInfo = "DisksInfo";

            public const string TotalDiskSizeMB = "TotalDiskSizeMB";
        }

        public static class SqlDatabase
        {
            public const string ServerName = "ServerName";

            public const string DatabaseName = "DatabaseName";

            public const string UserId = "UserId";
        }

        /// <summary>
        /// Mixes key names (Platform, PlatformVersion, Framework, FrameworkVersion) with values
        /// their summaries give for those keys, such as IISWebServer and the four framework names.
        /// </summary>
        public static class IIS
        {
            /// <summary>
            /// Platform Type
            /// </summary>
            public const string Platform = "Platform";

            /// <summary>
            ///  Platform :: IIS
            /// </summary>
            public const string IISWebServer = "IISWebServer";

            /// <summary>
            /// IIS version
            /// </summary>
            public const string PlatformVersion = "PlatformVersion";

            /// <summary>
            ///  Framework Name
            /// </summary>
            public const string Framework = "Framework";

            /// <summary>
            /// Framework Version
            /// </summary>
            public const string FrameworkVersion = "FrameworkVersion";

            /// <summary>
            /// Dot Net Framework
            /// </summary>
            public const string DotNet = ".Net";

            /// <summary>
            /// Java Framework
            /// </summary>
            public const string Java = "Java";

            /// <summary>
            /// PHP Framework
            /// </summary>
            public const string Php = "PHP";

            /// <summary>
            /// Python Framework
            /// </summary>
            public const string Python = "Python";
        }
    }
}
