/*
 * Holds an approval tier name, deriving its id from the name on each read and reporting a fixed
 * type label.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.RequestManagement
{
    public class ApprovalTierOut
    {
        public string Name { get; set; }

        public string id
        {
            get
            {
                // Example: " Tier One " trims to "Tier One", then becomes "Tier_One"; only space
                // characters are replaced.
                return Name.Trim().Replace(' ', '_');
            }
        }

        public string Type
        {
            get
            {
                return "ApprovalTiers";
            }
        }
        public ApprovalTierOut(string tierName)
        {
            Name = tierName;
        }
    }
}
