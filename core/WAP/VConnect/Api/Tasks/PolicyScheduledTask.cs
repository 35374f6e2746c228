/*
 * Every 30 seconds, outside demo mode, checks each enabled connection policy against its schedule
 * and runs the policies that are due. A daily policy is due when the current UTC minute lies
 * within five minutes after its schedule time, and a weekly policy also needs today's UTC day to
 * match. Several 30-second ticks fall inside one such window, so a static map from policy id to
 * last run time stops a policy from running more than once in it. Due VMOperation policies are
 * passed to VMOperationPolicyExecutor.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Tasks.Policies;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Policies;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class PolicyScheduledTask : VConnectScheduledTaskBase
    {
        private static readonly TimeSpan _taskInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// The map is shared by all instances and held only in memory, so after a restart every
        /// policy counts as never run.
        /// </summary>
        private static readonly Dictionary<int, DateTime> _policyLastExecutedTime = new Dictionary<int, DateTime>();

        public PolicyScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(
                repositoryFactory, 
                "Policies Task", 
                _taskInterval)
        {
        }

        public override void DoProcess()
        {
            if (Utils.IsDemoMode)
                return;

            DateTime currentDT = DateTime.UtcNow;

            using (var repository = _repositoryFactory.Create())
            {
                foreach (var policyDetail in repository.GetConnectionPolicies(x => x.IsEnabled))
                {
                    // Seconds are dropped, so a current time of 14:03:45 UTC becomes 14:03.
                    var policyTime = new TimeSpan(currentDT.Hour, currentDT.Minute, 0);
                    if (_policyLastExecutedTime.ContainsKey(policyDetail.Id))
                    {
                        var lastExecutedTime = _policyLastExecutedTime[policyDetail.Id];
                        // Only the time of day of the last run is compared, including its seconds:
                        // with a last run at 14:02:10, a current minute of 14:06 lies between
                        // 14:02:10 and 14:07:10, so the policy is skipped.
                        if (IsWithin5Min(lastExecutedTime.TimeOfDay, policyTime))
                            continue;
                    }

                    var scheduleInfo = JsonConvert.DeserializeObject<PolicyScheduleInfo>(policyDetail.ScheduleJson);

                    bool executeAction = false;
                    var scheduleTimeParts = scheduleInfo.ScheduleTime.Split(':');
                    // ScheduleTime is split on the colon into hours and minutes, so "14:00" gives
                    // 14 h 0 min; a value without a colon or with non-numeric parts throws here,
                    // and this method does not catch it.
                    var scheduleTime = new TimeSpan(int.Parse(scheduleTimeParts[0]), int.Parse(scheduleTimeParts[1]), 0);
                    switch (scheduleInfo.SchedulingFrequency.ToLower())
                    {
                        case "daily":
                            if (IsWithin5Min(scheduleTime, policyTime))
                                executeAction = true;
                            break;
                        case "weekly":
                            DayOfWeek scheduleInfoDay;
                            // The day name is matched ignoring case; if it fails to parse, the
                            // policy does not run.
                            if (Enum.TryParse(scheduleInfo.DayOfWeek, true, out scheduleInfoDay) &&
                                scheduleInfoDay == currentDT.DayOfWeek && IsWithin5Min(scheduleTime, policyTime))
                                executeAction = true;
                            break;
                    }
                    if (executeAction)
                    {
                        // The time is recorded before the policy runs, so a policy whose execution
                        // throws is still held back for the rest of its window.
                        if (_policyLastExecutedTime.ContainsKey(policyDetail.Id))
                            _policyLastExecutedTime[policyDetail.Id] = currentDT;
                        else
                            _policyLastExecutedTime.Add(policyDetail.Id, currentDT);

                        switch (policyDetail.PolicyType)
                        {
                            case PolicyType.VMOperation:
                                VMOperationPolicyExecutor.ExecuteVMOperation(policyDetail, _repositoryFactory);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both ends are inclusive, and the window does not wrap past midnight: a 09:30 schedule
        /// matches 09:30 through 09:35, while a 23:58 schedule matches only 23:58 and 23:59.
        /// </summary>
        private static bool IsWithin5Min(TimeSpan scheduleTime, TimeSpan policyTime)
        {
            return (policyTime >= scheduleTime && policyTime <= scheduleTime + TimeSpan.FromMinutes(5));
        }
    }
}
