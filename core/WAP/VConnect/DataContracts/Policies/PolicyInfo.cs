/*
 * Holds a connection policy for transfer, plus its schedule and a VM-operation setting shape. The
 * schedule is kept as JSON in the source data and parsed into PolicyScheduleInfo on construction.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.Policies
{
    public class PolicyInfo
    {       
        public int Id { get; set; }
        public string Name { get; set; }
        public PolicyType PolicyType { get; set; }
        public int ConnectionId { get; set; }
        public PolicyScheduleInfo ScheduleInfo { get; set; }
        public bool IsEnabled { get; set; }
        public string SettingJson { get; set; }

        public PolicyInfo()
        {

        }
        public PolicyInfo(IConnectionPolicyData data) : this()
        {
            SelbeLix.Operations.Common.DataMapper.Map(data, this);
            // The schedule is not covered by Map; it is parsed from ScheduleJson, which must not
            // be null because Json.NET throws on a null string.
            ScheduleInfo = JsonConvert.DeserializeObject<PolicyScheduleInfo>(data.ScheduleJson);
        }
    }

    public class VMOperationPolicySettingInfo
    {
        public string Type { get; set; }
        public string OperationName { get; set; }

    }

    public class PolicyScheduleInfo
    {
        /// <summary>
        /// Schedule parts are kept as raw strings, with no parsing or checks here.
        /// </summary>
        public string SchedulingFrequency { get; set; }
        public string ScheduleTime { get; set; }
        public string DayOfWeek { get; set; }
        public string WeekOfMonth { get; set; }
    }

}
