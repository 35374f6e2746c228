/*
 * Refers to a connection by numeric id and connection type.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VSphereConnectionRef
    {
        public int Id { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }
    }
}
