/*
 * Resolves client and local machine IP addresses. GetClientsIPAddresses takes the X-Forwarded-For
 * value, or UserHostAddress when that is empty, and turns it into addresses through
 * ParseIPAddressCSV. A loopback "::1" is replaced by the machine's IPv4 addresses from
 * GetMachineIPAddresses, which keeps them in a static field after the first DNS lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SelbeLix.WAP.Billing.Common.SharedUtils
{
    public static class IPAddressHelper
    {
        private const string WindowLocalMachineIP = "::1";
        private static IPAddress[] _machineIPAddresses;

        public static IPAddress[] GetClientsIPAddresses(System.Web.HttpRequest request)
        {
            IPAddress[] retIP = new System.Net.IPAddress[0];

            string nonLocalIP = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(nonLocalIP))
                nonLocalIP = request.UserHostAddress;

            // A blank value gives an empty array, not null.
            if (string.IsNullOrWhiteSpace(nonLocalIP))
                return retIP;

            nonLocalIP = nonLocalIP.Trim();

            if (nonLocalIP != WindowLocalMachineIP)
            {
                List<string> failedIPs;
                // Entries that fail to parse are dropped here, and the failed list is not used.
                return ParseIPAddressCSV(nonLocalIP, out failedIPs).ToArray();
            }
            else if (nonLocalIP == WindowLocalMachineIP)
            {
                return GetMachineIPAddresses();
            }

            return retIP;
        }

        /// <summary>
        /// Parses CSV of IPs into list.
        /// </summary>
        public static List<IPAddress> ParseIPAddressCSV(string ipAddressCsv, out List<string> failedIps)
        {
            failedIps = new List<string>();
            List<IPAddress> parsedIps = new List<IPAddress>();

            var input = ipAddressCsv.SplitX(',');

            foreach (var s in input)
            {
                IPAddress ip;
                if (IPAddress.TryParse(s.Trim(), out ip))
                {
                    parsedIps.Add(ip);
                }
                else 
                {
                    // Failed entries are stored as they came from the split, before trimming.
                    failedIps.Add(s);
                }
            
            }

            return parsedIps;
        }
    
        /// <summary>
        /// Returns the machine IP as a string
        /// </summary>
        public static string GetMachineIPAddress()
        {
            // Returns null when the host has no IPv4 address.
            IPAddress ipaddr = GetMachineIPAddresses().FirstOrDefault();
            if (ipaddr == null)
                return null;
            return ipaddr.ToString();
        }

        /// <summary>
        /// Returns all IPs (IPv4) for the Local Machine.
        /// </summary>
        public static IPAddress[] GetMachineIPAddresses()
        {
            // After the first call, the cached array is returned without another DNS lookup.
            if (_machineIPAddresses != null)
                return _machineIPAddresses;

            string myHost = System.Net.Dns.GetHostName();
            System.Net.IPAddress[] ips = System.Net.Dns.GetHostEntry(myHost).AddressList;

            // Only IPv4 addresses are returned.
            _machineIPAddresses = ips.Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();

            return _machineIPAddresses;
        }
    }
}
