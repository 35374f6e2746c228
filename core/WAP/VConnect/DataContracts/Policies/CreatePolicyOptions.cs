/*
 * Lists the options offered when a policy is created: times, days of week, weeks of month and
 * policy type names.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;

namespace SelbeLix.WAP.VConnect.DataContracts.Policies
{

    public class CreatePolicyOptions
    {
        public List<KeyValuePair> Times { get; set; }
        public List<KeyValuePair> DaysOfWeek { get; set; }
        public List<KeyValuePair> WeeksOfMonth { get; set; }
        
        public List<string> PolicyTypes { get; set; }
    }
}
