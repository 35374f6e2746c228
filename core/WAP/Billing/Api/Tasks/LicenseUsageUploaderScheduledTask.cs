using System;
using System.Linq;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.UsageTracker;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Api.Tasks
{
    /// <summary>
    /// Started by the billing API for each database: when the usage tracker is enabled, uploads
    /// the licence usage of that database (active subscriptions, API version) to the usage
    /// tracker URL at most once per upload interval, and records the attempt in the database.
    /// </summary>
    public class LicenseUsageUploaderScheduledTask : ScheduledTaskBase
    {
        private readonly CABillingRepoFactory _factory;

        public LicenseUsageUploaderScheduledTask(DatabaseSetting dbSetting)
            : base("LicenseUsageUploaderScheduledTask", TimeSpan.FromMinutes(9))
        {
            _factory = new CABillingRepoFactory(dbSetting);
        }

        public override void Process()
        {
            using (var db = _factory.Create())
            {
                if (!db.IsUsageTrackerEnabled() || DateTime.UtcNow - db.UsageTrackerLastUploadAttemptedTimestamp() < db.UsageTrackerUploadInterval())
                    return;

                var url = db.UsageTrackerUrl();
                var usage = new
                {
                    AssemblyVersion = typeof(LicenseUsageUploaderScheduledTask).Assembly.GetName().Version.ToString(),
                    TotalActiveSubscriptions = db.GetActiveSubscriptionsList().Count(),
                };
                var usageData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(usage)));
                try
                {
                    new UsageTrackerRestClient(url, "<USAGE_SERVICE_USER>", "<USAGE_SERVICE_KEY>", TimeSpan.FromMinutes(1))
                        .PostAsync(new Uri(url), usageData).Wait(TimeSpan.FromMinutes(1));
                }
                catch (Exception e)
                {
                    Log.WriteWarning("SelbeLix.WAP.Billing.Core", "Licence usage upload to '{0}' failed: {1}", url, e.GetBaseException().Message);
                }

                // An attempt counts whether or not it reached the tracker, so a failing upload is
                // tried again only after a full interval.
                db.UpdateUsageTrackerLastUploadAttemptedTimestamp(DateTime.UtcNow);
                db.SaveChanges();
            }
        }
    }
}
