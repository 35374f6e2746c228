namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// The time frames VMM keeps a VM's performance data for (PerformanceData.TimeFrame).
    /// </summary>
    public static class VMPerformanceViewType
    {
        public const string AnHour = "Hour";
        public const string ADay = "Day";
        public const string AMonth = "Month";
    }
}
