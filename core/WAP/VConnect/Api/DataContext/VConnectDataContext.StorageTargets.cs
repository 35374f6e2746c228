/*
 * Stores a tenant's backup targets through the generic platform connection methods. An add forces
 * the tenant-subscription scope onto the input, an update reuses UpdatePlatformConnection, and
 * both wrap the stored connection in a DataDomainConnection.
 */
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    /// <summary>
    /// A tenant's backup targets (TenantController): Data Domain connections scoped to the tenant's subscription.
    /// </summary>
    public partial class VConnectDataContext
    {
        public DataDomainConnection AddStorageTarget(string subscriptionId, DataDomainConnectionIn connection)
        {
            // Scope and ScopeId are written onto the caller's object, so any values it carried are
            // replaced and the object itself is changed.
            connection.Scope = ConnectionScope.TenantSubscription;
            connection.ScopeId = subscriptionId;
            return new DataDomainConnection(AddPlatformConnection(connection, false));
        }

        public DataDomainConnection UpdateStorageTarget(int connectionId, DataDomainConnectionIn connection)
        {
            // The id argument overrides any ConnectionId the input carried.
            connection.ConnectionId = connectionId;
            UpdatePlatformConnection(connection);
            // Reads the connection back after the update, so the result shows what was stored, not
            // the input.
            return new DataDomainConnection(GetPlatformConnection(connectionId));
        }
    }
}
