using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.ScriptExtensions
{
    /// <summary>
    /// Formats parameters.
    /// </summary>
    public class TenantNetworkFormat
    {
        /// <summary>
        /// Gets the name of the SCVMM network device.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns>the fomatted name</returns>
        public static string GetNetworkDeviceName(string subscriptionId, string deviceName)
        {
            // A device name of the form "<subscriptionId>:<name>" is reduced to <name>. For
            // example, "abc:nic1" with "abc" gives "nic1".
            var subscriptionNameParts = deviceName.Split(new[] {":"}, StringSplitOptions.None);

            // Only the part after the first ":" is kept, so "abc:a:b" gives "a". A name with
            // another prefix, or with no ":", is returned unchanged.
            if (subscriptionNameParts.Count() > 1 && subscriptionNameParts[0] == subscriptionId)
            {
                return subscriptionNameParts[1];
            }
            return deviceName;
        }
    }
}
