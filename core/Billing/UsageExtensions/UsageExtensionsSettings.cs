/*
 * Root settings object holding a version string and a list of UsageExtensionSettings entries.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Billing.UsageExtensions
{
    public class UsageExtensionsSettings
    {
        public string Version { get; set; }

        public List<UsageExtensionSettings> Extensions { get; set; }



    }
}
