namespace SelbeLix.WAP.VConnect.DataContracts.Discovery
{
    /// <summary>
    /// Outcome of an assessment check, or of a whole report.
    /// </summary>
    public enum AssessmentReportStatus
    {
        Unknown = 0,
        Passed = 1,
        Warning = 2,
        Failed = 3,
    }
}
