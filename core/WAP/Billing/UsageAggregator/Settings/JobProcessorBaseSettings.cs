/*
 * Holds job processor settings, built from a SettingsReader through the billing settings base
 * class.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
	public class JobProcessorBaseSettings : WAP.Billing.Common.Settings.BillingSettings
	{
		/// <summary>
		/// Every value is kept as a raw string, and nothing in this class parses or checks it.
		/// </summary>
		public string Enabled { get; set; }

		public string ReadBatchSize { get; set; }

		public string PollingIntervalSeconds { get; set; }

		public string ErrorBackoffIntervalSeconds { get; set; }

		public string IsMasterExpirationInSeconds { get; set; }

		/// <summary>
		/// Hands the reader and a false flag on to the base constructor.
		/// </summary>
		public JobProcessorBaseSettings(SettingsReader sr) : base(sr, false)
		{
		}
	}
}
