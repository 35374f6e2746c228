/*
 * Holds the mode strings naming plain FTP and SSH-based SFTP.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
	public static class FtpModeSettings
	{
		public const string FTP = "FTP";
		public const string SSHFTP = "SFTP";
	}
}
