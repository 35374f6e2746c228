/*
 * Wraps a VMM network record for display, exposing its id, name, owner and server, and works out
 * at construction which VMM server hosts it. The constructor matches the network's stamp id
 * against the supplied stamp list and keeps the name of that stamp's VMM server, so the list must
 * already be loaded when the model is built. A missing owner, stamp or server yields an empty
 * value rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.SpfClient.SpfAdmin;
using SelbeLix.WAP.SpfClient.SpfService;

namespace SelbeLix.WAP.SpfClient
{
    public class NetworkModel
    {
        private readonly VMNetwork _network;
        private readonly String _serverName;

        public Guid id
        {
            get
            {
                return this._network.ID;
            }
        }

        public string DisplayName
        {
            get
            {
                return this._network.Name;
            }
        }

        public string StatusString
        {
            get
            {
                return "Enabled";
            }
        }

        public string Tenant
        {
            get
            {
                // A missing owner and an owner without a user name both give an empty tenant, so
                // callers get a string rather than null here.
                if (this._network.Owner == null || this._network.Owner.UserName == null)
                {
                    return string.Empty;
                }
                return this._network.Owner.UserName;
            }
        }

        public string VmmServer
        {
            get
            {
                return this._serverName;
            }
        }

        public Guid Subscription
        {
            get
            {
                // Without an owner role id, the subscription reads as Guid.Empty.
                if (this._network.Owner == null || this._network.Owner.RoleID == null)
                {
                    return Guid.Empty;
                }

                return this._network.Owner.RoleID.Value;
            }
        }

        public string Type
        {
            get
            {
                return "Network";
            }
        }
            
        public NetworkModel(VMNetwork network, List<Stamp> stamps)
        {
            if (network == null)
            {
                throw new ArgumentNullException("network");
            }

            if (stamps == null)
            {
                throw new ArgumentNullException("stamps");
            }

            this._network = network;

            var networkStamp = stamps.Where(s => s.ID == network.StampId)
                .FirstOrDefault();

            // The server type match ignores case, so "vmm" also counts, and SingleOrDefault throws
            // if a stamp lists more than one such server.
            var networkStampServer = networkStamp != null ?
                networkStamp.Servers.SingleOrDefault(s => s.ServerType.Equals("VMM", StringComparison.OrdinalIgnoreCase))
                : null;

            // An unmatched stamp and a stamp with no VMM server both leave the server name empty.
            this._serverName = networkStampServer != null ? networkStampServer.Name
                : String.Empty;
        }
    }
    public static class SCAdminConstants
    {
        public static System.Guid AdministratorRoleID = new Guid("75700CD5-893E-4F68-ADA7-50EF4668ACC6");

    }
}
