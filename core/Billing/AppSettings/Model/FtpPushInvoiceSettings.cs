/*
 * Holds the settings group for pushing invoice files to an FTP or SFTP server. It covers the
 * connection details, an on/off switch, auto-approval, file naming and a processing date window.
 * Every property carries AppSettingKey with Category "FtpPushInvoice". The constant strings supply
 * help text and select options to the attributes, which only accept compile-time constants.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class FtpPushInvoiceSettings : BaseSettingsGroupModel
    {
        /// <summary>
        /// Comma-joined list of two mode values, handed to SelectBoxOptions on FtpMode.
        /// </summary>
        const string FtpModeList = "FTP,SFTP";
        const string ServerHelpText = "<div>like 192.168.1.100 or localhost</div>";
        const string DestinationHelpText = "<div>(OPTIONAL) like InvoiceCsv</div>";
        const string ProcessFromHelpText = "<div>Set a date since WAP existance. Date format YYYY/MM/DD</div>";
        const string ProcessToHelpText = "<div>Set a date till which the csv files has to be bushed to the ftp server. Date format YYYY/MM/DD</div>";
        const string InvoiceFileFormatHelpText = "<div>(OPTIONAL) like SelbeLix_[InvoiceCycleDate:yyyy-MMM] (or) [InvoiceCycleDate:yyyy-MMM]_SelbeLix</div>";

        /// <summary>
        /// Enabled and IsAutoApproveInvoices are the only booleans here, and neither is marked
        /// mandatory. The mandatory fields are the server, user name, password, mode and both
        /// dates.
        /// </summary>
        [AppSettingKey(Category = "FtpPushInvoice", Label = "Is Ftp Push Enabled")]
        public bool Enabled { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Ftp Server Host Address", IsMandatory = true)]
        [AppSettingHelp(ServerHelpText)]
        public string FtpServer { get; set; }

        /// <summary>
        /// Port is held as a string, and nothing in this class checks that it is numeric or in
        /// range.
        /// </summary>
        [AppSettingKey(Category = "FtpPushInvoice", Label = "Ftp Server Port")]
        public string Port { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Ftp Username", IsMandatory = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Password is the only property in this group flagged IsSensitiveData.
        /// </summary>
        [AppSettingKey(Category = "FtpPushInvoice", IsSensitiveData = true, Label = "Ftp Password", IsMandatory = true)]
        public string Password { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Ftp Mode", IsMandatory = true)]
        [SelectBoxOptions(FtpModeList)]
        public string FtpMode { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Destination Folder")]
        [AppSettingHelp(DestinationHelpText)]
        public string DestinationFolder { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Auto Approve Invoices?")]
        public bool IsAutoApproveInvoices { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Invoice File Format")]
        [AppSettingHelp(InvoiceFileFormatHelpText)]
        public string InvoiceFileFormat { get; set; }

        /// <summary>
        /// Both date bounds are plain strings, so the YYYY/MM/DD format named in their help text is
        /// neither parsed nor checked here.
        /// </summary>
        [AppSettingKey(Category = "FtpPushInvoice", Label = "Process From Date", IsMandatory = true)]
        [AppSettingHelp(ProcessFromHelpText)]
        public string ProcessFromDate { get; set; }

        [AppSettingKey(Category = "FtpPushInvoice", Label = "Process To Date", IsMandatory = true)]
        [AppSettingHelp(ProcessToHelpText)]
        public string ProcessToDate { get; set; }
    }
}
