/*
 * A plain string container for credentials, a region endpoint, an output location, a database and
 * usage windows. Unlike the job settings types, it takes no SettingsReader.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AwsUsageRecordSettings 
    {
        public string AWSAccessKey { get; set; }
        public string AWSAccessSecretKey { get; set; }
        public string RegionEndPoint { get; set; }
        public string NumberOfDaysOfUsage { get; set; }
        public string NumberOfHoursOfNoUsage { get; set; }
        public string OutputLocation { get; set; }
        public string AWSDatabase { get; set; }
    }
}
