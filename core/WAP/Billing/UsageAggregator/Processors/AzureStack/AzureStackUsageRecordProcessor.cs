/*
 * Each run starts an AzureStackUsageReader with the admin subscription, the certificate sign-in
 * settings and the endpoint settings, asking for subscriber usage aggregates. It reads from the
 * page link stored under AzureStackUsageStateName. Each page becomes raw usage records written
 * through a repository of its own. The link is saved only after that write, so a run that stops
 * resumes with the first page it did not save. The loop ends on a page with no data, on a suspend
 * request from the reader, or when the scheduler is stopping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack
{
    /// <summary>
    /// Reads the subscribers' daily usage aggregates from the Azure Stack admin endpoint page by
    /// page, stores each as a raw usage record and saves the next page link as its state, so the
    /// next run resumes there.
    /// </summary>
    internal sealed class AzureStackUsageRecordProcessor : AggregatorBase
    {
        public static readonly string LogSourceName = "AzureStackUsageProcessor";
        private readonly AzureStackUsageRecordProcessorSettings _settings;

        public AzureStackUsageRecordProcessor(AzureStackUsageRecordProcessorSettings settings, CoreSettings coreSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
        }

        /// <summary>
        /// The state row is found by this name. Changing it makes the next run start without a
        /// saved link.
        /// </summary>
        public static string AzureStackUsageStateName => typeof(AzureStackUsageRecordProcessor).Name + "-AzureStackUsage";

        internal override Task<bool> DoProcessing()
        {
            var reader = new AzureStackUsageReader();
            // The reader takes only strings, so the ADFS flag and the two day and hour limits are
            // passed exactly as the settings hold them.
            reader.Initialize(new Dictionary<string, string>
            {
                {"SubscriptionId", _settings.AdminSubscriptionId},
                {"TenantId", _settings.TenantId},
                {"ApplicationId", _settings.ApplicationId},
                {"CertificateThumbprint", _settings.CertificateThumbprint},
                {"AzureStackAdminArmEndpointUrl", _settings.AzureStackAdminArmEndpointUrl},
                {"AzureStackTokenRequestResourceUrl", _settings.AzureStackTokenRequestResourceUrl},
                {"AzureStackAuthorityEndpointUrl", _settings.AzureStackAuthorityEndpointUrl},
                {"AzureStackUsageRequestType", "SubscriberUsageAggregates"},
                {"IsAdfs", _settings.IsADFS},
                {"NumberOfDaysOfUsage", _settings.NumberOfDaysOfUsage},
                {"NumberOfHoursOfNoUsage", _settings.NumberOfHoursOfNoUsage}
            });

            // This blocks on the lookup. If the state is new, the reader receives whatever cursor
            // a new state holds.
            var lastId = stateManager.GetLastUsageIdDataAsync(AzureStackUsageStateName).Result;
            var count = 0;
            SourceDataCollection<UsageAggregate> page;
            do
            {
                page = reader.Read(lastId, _batchSize);
                if (page.Data == null)
                    break;
                using (var repo = RepoFactory.Create())
                {
                    // One record that fails to map, for example one without a start or end time,
                    // throws before anything is written. In that case the page is not stored and
                    // the state does not move.
                    repo.AddUsageRecords(page.Data.Select(MapToUsageRecordData).ToList());
                }
                stateManager.SetLastUsageIdData(AzureStackUsageStateName, page.LastId, DateTime.UtcNow);
                count += page.Data.Count;
                lastId = page.LastId;
            } while (!page.IsSuspendProcessing && !scheduler.IsStopping);

            Log.WriteInfo(LogSourceName, "AzureStackUsageProcessor: Run completed. {0} records written for admin subscription id {1}",
                count, _settings.AdminSubscriptionId);
            return Task.FromResult(false);
        }

        private static UsageRecordData MapToUsageRecordData(UsageAggregate record)
        {
            // Most fields use null-conditional access, so a record without properties or instance
            // data still maps its optional fields to null or to the fallbacks.
            var properties = record.properties;
            var resources = properties?.InstanceData?.MicrosoftResources;
            // Meter name and unit come from the record when it has them and from the meter table
            // otherwise. The category always comes from the table.
            var meter = AzureStackMeterInfo.Get(properties?.meterId);
            var resourceUri = resources?.resourceUri ?? string.Empty;
            // Empty entries are dropped, so the leading slash adds no part. For example,
            // "/subscriptions/s1/resourceGroups/g1/providers/Microsoft.Compute/virtualMachines/vm1"
            // gives 8 parts with Microsoft.Compute at index 5, and an empty URI gives none, so the
            // default is used.
            var uriParts = resourceUri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Quantities are written with the invariant culture, so 1.5 is always stored as "1.5"
            // and never with a comma. The resource key is the upper-cased meter id. The times keep
            // their offsets while parsing and are converted to UTC.
            return new UsageRecordData
            {
                SubscriptionId = properties?.subscriptionId,
                ExternalRecordId = "-1",
                ProviderName = "Microsoft.AzureStack",
                // "/subscriptions/{id}/resourceGroups/{group}/providers/{provider}/..." names its provider sixth.
                ServiceType = uriParts.Length > 5 ? uriParts[5] : "SelbeLix.AzureStack",
                Properties = new Dictionary<string, string>
                {
                    {"Id", record.id},
                    {"Name", record.name},
                    {"Type", record.type},
                    {"SubscriptionId", properties?.subscriptionId},
                    {"UsageStartTime", properties?.usageStartTime},
                    {"UsageEndTime", properties?.usageEndTime},
                    {"ResourceUri", resourceUri},
                    {"Location", resources?.location},
                    {"Tags", resources?.tags != null ? JsonConvert.SerializeObject(resources.tags) : string.Empty},
                    {"MeterId", properties?.meterId},
                    {"MeterName", properties?.meterName ?? meter.MeterName},
                    {"MeterCategory", meter.ResourceProvider},
                    {"Unit", properties?.unit ?? meter.Unit},
                    {"Quantity", properties?.quantity.ToString(CultureInfo.InvariantCulture)}
                },
                Resources = new Dictionary<string, string>
                {
                    {properties?.meterId.ToUpper(), properties?.quantity.ToString(CultureInfo.InvariantCulture)}
                },
                StartTime = DateTimeOffset.Parse(properties?.usageStartTime, CultureInfo.InvariantCulture).UtcDateTime,
                EndTime = DateTimeOffset.Parse(properties?.usageEndTime, CultureInfo.InvariantCulture).UtcDateTime,
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = UsageSourceEnum.AzureStackUsage.ToString()
            };
        }
    }
}
