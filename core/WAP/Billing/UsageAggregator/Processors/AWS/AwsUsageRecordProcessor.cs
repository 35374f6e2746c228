/*
 * Each run reads the reader's parameters from the AWSConnectionString JSON setting, starts an
 * AwsUsageReader with them, and reads pages starting from the string cursor stored under
 * AwsUsageStateName. Each page is mapped to raw usage records and written through a fresh
 * repository before the cursor is saved, so a run that stops partway resumes after the last stored
 * page. The loop ends when the reader returns no data, when the page asks to suspend, or when the
 * scheduler is stopping. The run then logs how many rows it wrote.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Amazon.Athena.Model;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AWS
{
    /// <summary>
    /// Reads the AWS cost and usage report rows through AwsUsageReader from the position saved in
    /// its state and stores each row as a raw usage record billed to the access key. The
    /// AWSConnectionString setting holds the reader's settings as a JSON object (as the seeder writes it)
    /// (AWSAccessKey, AWSAccessSecretKey, RegionEndPoint, OutputLocation, AWSDatabase,
    /// NumberOfDaysOfUsage, NumberOfHoursOfNoUsage).
    /// </summary>
    internal sealed class AwsUsageRecordProcessor : AggregatorBase
    {
        public static readonly string LogSourceName = "AwsUsageProcessor";
        private readonly AwsUsageRecordProcessorSettings _settings;

        public AwsUsageRecordProcessor(AwsUsageRecordProcessorSettings settings, CoreSettings coreSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
        }

        /// <summary>
        /// The state row is found by this name, "AwsUsageRecordProcessor-AwsUsage". Renaming the
        /// class or the suffix makes the next run start from a new, empty state.
        /// </summary>
        public static string AwsUsageStateName => typeof(AwsUsageRecordProcessor).Name + "-AwsUsage";

        internal override Task<bool> DoProcessing()
        {
            // The copy uses OrdinalIgnoreCase, so the keys in the setting match in any case. A
            // null setting deserializes "{}" into an empty dictionary.
            var parameters = new Dictionary<string, string>(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(_settings.AWSConnectionString ?? "{}"), StringComparer.OrdinalIgnoreCase);
            // If the key is absent, accessKey stays null, and every record of the run then has a
            // null SubscriptionId.
            parameters.TryGetValue("AWSAccessKey", out var accessKey);

            var reader = new AwsUsageReader(new TrisulLogWriter());
            reader.Initialize(parameters);
            // The cursor is the reader's own string. This class only stores it and hands it back
            // unchanged.
            var lastId = stateManager.GetLastUsageIdDataAsync(AwsUsageStateName).Result;
            var count = 0;
            SourceDataCollection<Dictionary<Datum, Datum>> page;
            do
            {
                page = reader.Read(lastId, _batchSize);
                if (page.Data == null)
                    break;
                using (var repo = RepoFactory.Create())
                {
                    // The records are written before the cursor moves. If the write throws, the
                    // saved cursor still points before this page, and the next run reads the page
                    // again.
                    repo.AddUsageRecords(page.Data.Select(r => MapToUsageRecordData(r, accessKey)).ToList());
                }
                stateManager.SetLastUsageIdData(AwsUsageStateName, page.LastId, DateTime.UtcNow);
                count += page.Data.Count;
                lastId = page.LastId;
            } while (!page.IsSuspendProcessing && !scheduler.IsStopping);

            Log.WriteInfo(LogSourceName, "AwsUsageProcessor: Run completed. {0} records written for AWS SubscriptionId {1}", count, accessKey);
            return Task.FromResult(false);
        }

        private static UsageRecordData MapToUsageRecordData(Dictionary<Datum, Datum> row, string accessKey)
        {
            // Keys and values are the VarCharValue strings of the Athena cells. Two columns with
            // the same name, or more than one null key, make ToDictionary throw, and the whole
            // page fails.
            var properties = row.ToDictionary(p => p.Key?.VarCharValue, p => p.Value?.VarCharValue);
            // Value gives null for a column the row lacks.
            string Value(string key) => properties.TryGetValue(key, out var value) ? value : null;
            // The only resource is the upper-cased line_item_resource_id, or an empty string when
            // it is missing, mapped to the usage amount text. Both dates are parsed with the
            // invariant culture and shifted to UTC, and a missing date column makes DateTime.Parse
            // throw.
            return new UsageRecordData
            {
                SubscriptionId = accessKey,
                ExternalRecordId = "-1",
                ProviderName = "selbelix-Aws",
                ServiceType = "AWSUsage",
                Properties = properties,
                Resources = new Dictionary<string, string> { { (Value("line_item_resource_id") ?? string.Empty).ToUpper(), Value("line_item_usage_amount") } },
                StartTime = DateTime.Parse(Value("line_item_usage_start_date"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                EndTime = DateTime.Parse(Value("line_item_usage_end_date"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = "Aws"
            };
        }
    }
}
