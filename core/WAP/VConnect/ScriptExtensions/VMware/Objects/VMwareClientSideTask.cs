using System;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.VMware.Objects
{
    /// <summary>
    /// A VMware task tracked on the client side
    /// </summary>
    public class VMwareClientSideTask
    {
        public string Uid { get; set; }

        public string State { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }

        /// <summary>
        /// The value is expected to be 0 to 100, but nothing here enforces it.
        /// </summary>
        public int PercentComplete { get; set; }

        public string Name { get; set; }

        public string Result { get; set; }
    }
}
