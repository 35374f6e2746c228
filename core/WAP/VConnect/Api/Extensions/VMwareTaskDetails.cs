/*
 * Serializable snapshot of a VMware task's identity, name, state, progress, times, result and
 * error. UpdateFrom refreshes only progress, state, finish time and error message from a TaskInfo,
 * and leaves identity, start time and result as they were.
 */
using Vim25Api;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    using System;

    // Contains key attributes of VMware task
    [Serializable]
    public class VMwareTaskDetails
    {
        // Identification
        public string Id { get; set; }
        public string Key { get; set; }
        public int EventChainId { get; set; }
        public bool IsRealTask { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public string State { get; set; }
        public float PercentComplete { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }

        public string ResultValue { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// This is a property, not a method; it reads, for example, "Task 'Clone' is success. Id:
        /// task-1 | Description: copy", built from Name, State, Id and Description.
        /// </summary>
        public string ToString
        {
            get
            {
                return string.Format("Task '{0}' is {1}. Id: {2} | Description: {3}",
                    this.Name, this.State, this.Id, this.Description);
            }
        }

        public void UpdateFrom(TaskInfo taskInfo)
        {
            this.PercentComplete = taskInfo.progress;
            this.State = taskInfo.state.ToString();
            this.FinishTime = taskInfo.completeTime;
            // A task without an error gets an empty ErrorMessage, not null.
            this.ErrorMessage = taskInfo.error != null ? taskInfo.error.localizedMessage : string.Empty;
        }
    }
}
