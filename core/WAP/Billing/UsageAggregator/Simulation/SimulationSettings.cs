/*
 * Process-wide mutable values for the simulation: the subscriptions file path, the sample
 * directory, and the start and end times.
 */
using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.Simulation
{
    public static class SimulationSettings
    {
        public static string SubscriptionsFilePath { get; set; }
        public static string SampleUsageRecordsDir { get; set; }
        public static DateTime StartTime { get; set; }
        public static DateTime EndTime { get; set; }
    }
}
