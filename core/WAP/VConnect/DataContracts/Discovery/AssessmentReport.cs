/*
 * Collects the assessment results for one discovered resource at a site, with an overall status
 * and its text form; the constructor starts Details empty so Add works at once.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Discovery
{
    public class AssessmentReport
    {
        public string SiteName { get; set; }
        public long DiscoveredResourceId { get; set; }
        public AssessmentReportStatus OverallStatus { get; set; }
        public string OverallStatusString { get { return OverallStatus.ToString(); } set {; } }
        public string ReportTime { get; set; }
        public List<Assessment> Details { get; set; }

        public AssessmentReport()
        {
            Details = new List<Assessment>();
        }

        public void Add(Assessment assessment)
        {
            Details.Add(assessment);
        }
    }
}
