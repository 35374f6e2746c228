/*
 * Two flat data shapes for an IP address pool, one for input and one for output, with matching
 * network settings. The output shape adds a read-only string id that is derived from Id.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class IpAddressPoolInput
    {
        public int Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

        public string SubnetMask
        {
            get;
            set;
        }
        public string DefaultGateway
        {
            get;
            set;
        }
        public string AlternateGateway
        {
            get;
            set;
        }
        public string Dns
        {
            get;
            set;
        }
        public string Wins
        {
            get;
            set;
        }

        public string IpAddressRanges
        {
            get;
            set;
        }
    }

    public class IpAddressPoolOut
    {
        /// <summary>
        /// Computed from Id on every read and has no setter. For example, Id 7 gives "7", and an
        /// unset Id gives "0".
        /// </summary>
        public string id
        {
            get
            {
                return this.Id.ToString();
            }
        }

        public int Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

        public string SubnetMask
        {
            get;
            set;
        }
        public string DefaultGateway
        {
            get;
            set;
        }
        public string AlternateGateway
        {
            get;
            set;
        }
        /// <summary>
        /// The input type spells these Dns and Wins, but this type uses DNS and WINS, so any copy
        /// between the two by exact property name must allow for the casing.
        /// </summary>
        public string DNS
        {
            get;
            set;
        }
        public string WINS
        {
            get;
            set;
        }
        public string IpAddressRanges
        {
            get;
            set;
        }
    }

}
