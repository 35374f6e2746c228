/*
 * Holds one check's result within an assessment report; StatusString always reads Status as text
 * and ignores writes, so deserializing it has no effect.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Discovery
{
    public class Assessment
    {
        public string CheckName { get; set; }
        public AssessmentReportStatus Status { get; set; }
        public string StatusString { get { return Status.ToString(); } set {; } }
        public string Title { get; set; }

        public string Description { get; set; }
        public string DisplayMessage { get; set; }

        //url
        public string LearnMoreLink { get; set; }
    }
}
