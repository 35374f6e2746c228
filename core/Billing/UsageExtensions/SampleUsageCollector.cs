/*
 * Returns fixed usage data without contacting any source. It builds one record per requested id,
 * each an hour-long VirtualMachine record starting on the same fixed date, with the same CPU and
 * RAM values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelbeLix.Billing.Contracts;

namespace SelbeLix.Billing.UsageExtensions
{
	public class SampleUsageCollector : IUsageCollector
	{
		public CollectorDetails Details { get; private set; }

		private string Argument1 { get; set; }

		/// <summary>
		/// Details are fixed to Subscription collection in batches of 100 whatever the settings
		/// hold; only arg1 is read.
		/// </summary>
		public void Initialize(IDictionary<string, string> initSettings, ILog logger)
		{
			Argument1 = initSettings["arg1"];
			Details = new CollectorDetails
			{
				CollectionFor = "Subscription",
				RequestBatchSize = 100
			};
		}

		public Task<UsageCollectionResult> GetRecordsAsync(UsageCollectionInput input)
		{
			UsageRecordList usageRecords = new UsageRecordList();
			foreach (string id in input.ToProcessIds)
			{
				DateTime dateTime = new DateTime(2015, 08, 29);
				UsageRecord usageRecord = new UsageRecord
				{
					EventId = -1,
					ResourceId = "ResourceId",
					ProviderName = "systemcenterx",
					ExternalRecordId = "-1",
					SubscriptionId = id,
					ServiceType = "VirtualMachine",
					StartTime = dateTime,
					EndTime = dateTime.AddHours(1),
					Properties = new Dictionary<string, string>
					{
						{"VMName", "TestSC1"}
					},
					Resources = new Dictionary<string, string>
					{
						{"CPU", "2"},
						{"RAM", "3.5"}
					}
				};
				usageRecords.Add(usageRecord);
			}

			// Every requested id is reported as processed, so two ids give two records and both
			// ids come back in ProcessedIds.
			return Task.FromResult(new UsageCollectionResult
			{
				ProcessedIds = input.ToProcessIds,
				CallAfterSeconds = 60,
				Records = usageRecords,
				AdditionalDetailsJson = ""
			});
		}

		public void Dispose() { }
	}
}
