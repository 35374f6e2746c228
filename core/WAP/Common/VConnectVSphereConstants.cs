/*
 * Property names for vSphere. CapacityInKB and CapacityKB differ only in the case of their first
 * letter ("capacityInKB" and "CapacityInKB"), so each must be used exactly where that casing is
 * expected.
 */
namespace SelbeLix.WAP.Common
{
    public class VConnectVSphereConstants
    {
        public const string CapacityInKB = "capacityInKB";
        public const string CapacityKB = "CapacityInKB";
        public const string MacAddress = "macAddress";
        public const string Datastore = "datastore";
        public const string ThinProvisioned = "thinProvisioned";
        public const string EagerlyScrub = "eagerlyScrub";
    }
}
