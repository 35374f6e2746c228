/*
 * Settings for pushing invoices over FTP: server, credentials, mode, destination, file format, an
 * optional date range and approval flags, all held as strings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class FtpPushInvoiceSettings : JobProcessorBaseSettings
    {
        public string IsAutoApproveInvoices { get; set; }
        public string IsDispatchInvoicesWithZeroAmount { get; set; }


        public string FtpServer { get; set; }

        public string Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string FtpMode { get; set; }

        public string DestinationFolder { get; set; }

        public string InvoiceFileFormat { get; set; }

        public string ProcessFromDate { get; set; }
        public string ProcessToDate { get; set; }

        public FtpPushInvoiceSettings(SettingsReader sr) 
            : base(sr)
        {
            // These are assigned after the base constructor runs, so these fixed values replace
            // any it set. They give a batch of 200, polling every two minutes, a four-minute error
            // backoff and a ten-minute master expiration.
            ReadBatchSize = "200";
            PollingIntervalSeconds = "120";
            ErrorBackoffIntervalSeconds = "240";
            IsMasterExpirationInSeconds = "600";

        }
    }
}
