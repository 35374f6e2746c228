/*
 * Implements IConnection with plain properties shared by platform connection outputs such as
 * AzureConnectionOut. It can be filled from stored connection data through DataMapper.Map.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class PlatformConnectionImplBase : IConnection
    {
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        /// <summary>
        /// Virtual so that a subclass can fix the type, as AzureConnectionOut does by always
        /// returning Azure.
        /// </summary>
        public virtual ConnectionTypeEnum ConnectionType { get; set; }
        public ConnectionScope Scope { get; set; }
        public string ScopeId { get; set; }
        public bool IsAllowManagement { get; set; }
        public bool IsEnabledForProvisioning { get; set; }
        public bool IsEnabledForServiceRequests { get; set; }
        public string CreatedByUser { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }


        public PlatformConnectionImplBase()
        {
        }

        /// <summary>
        /// The derived classes shown here call base() instead of this constructor, and they map
        /// their own fields.
        /// </summary>
        public PlatformConnectionImplBase(IConnectionData data)
        {
            DataMapper.Map<IConnectionData, PlatformConnectionImplBase>(data, this);
        }
    }
}
