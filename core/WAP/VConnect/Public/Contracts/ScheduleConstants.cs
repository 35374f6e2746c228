using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Values a backup schedule input carries.
    /// </summary>
    public static class ScheduleConstants
    {
        /// <summary>
        /// The platforms of the VMs a backup schedule protects.
        /// </summary>
        public static class VMPlatform
        {
            public const string VMWare = VConnectConstants.VMwareVMPlatform;
            public const string HyperV = VConnectConstants.HyperVVMPlatform;
        }
    }
}
