using System.Collections.Generic;

namespace SelbeLix.Billing.UsageExtensions
{
    /// <summary>
    /// One configured usage extension: the collector class to create (full type name and
    /// assembly), whether it runs, and the arguments it is initialized with.
    /// </summary>
    public class UsageExtensionSettings
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        public string ProviderFullName { get; set; }

        public string ProviderAssemblyName { get; set; }

        public Dictionary<string, string> Arguments { get; set; }
    }
}
