/*
 * Describes a resource's usage for one subscription: the admin, the plan name, the number of
 * units, a time span and free-form string properties. The parameterless constructor starts with an
 * empty property dictionary. The full constructor copies every argument into the matching
 * property.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResoucreInfo
    {
        public ResoucreInfo()
        {
            Properties = new Dictionary<string, string>();
        }

        public ResoucreInfo(string subscriptionId, string admin, string planName, double units, Dictionary<string,string> properties, DateTime start, DateTime end)
        {
            SubscriptionId = subscriptionId;
            Admin = admin;
            PlanName = planName;
            Units = units;
            StartTime = start;
            EndTime = end;
            // The dictionary's entries are copied into a new instance, so later changes to the
            // caller's dictionary do not show up here. A null argument makes the Dictionary
            // constructor throw ArgumentNullException.
            Properties = new Dictionary<string, string>(properties);
        }

        public string SubscriptionId { get; set; }
        public string Admin { get; set; }
        public string PlanName { get; set; }
        public double Units { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
