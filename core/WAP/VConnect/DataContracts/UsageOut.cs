/*
 * Reports one usage figure against its limit, with display labels for the value, the unit and the
 * group. CurrentValue and Limit are 64-bit integers.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class UsageOut
    {
        public string DisplayName { get; set; }
        public Int64 CurrentValue { get; set; }
        public Int64 Limit { get; set; }
        public string UnitDisplayName { get; set; }
        public string GroupId { get; set; }
        public string GroupDisplayName { get; set; }

        public UsageOut()
        {          
        }
    }


}
