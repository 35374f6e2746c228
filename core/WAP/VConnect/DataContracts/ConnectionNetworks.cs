/*
 * Pairs a connection id with a list of network names or backup names. Both constructors start with
 * empty lists, so callers can add entries without checking for null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class ConnectionNetworks
    {
        public int ConnectionId { get; set; }
        public List<string> Networks { get; set; }

        public ConnectionNetworks()
        {
            Networks = new List<string>();
        }
    }

    public class ConnectionBackups
    {
        public int ConnectionId { get; set; }
        public List<string> Backups { get; set; }

        public ConnectionBackups()
        {
            this.Backups = new List<string>();
        }
    }
}
