/*
 * Runs every 15 minutes for one billing database but acts at most once per catch-up period. It
 * reads the settings, returns early when health alerts are off or the last check is too recent,
 * then collects unhealthy agents. If there are any, and admin addresses are set, it queues one
 * HTML email. It then records the check time, and the email and the timestamp are saved together.
 */
using System;
using System.Globalization;
using System.Linq;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using Constants = SelbeLix.WAP.Billing.Common.Settings.Constants;

namespace SelbeLix.WAP.Billing.Api.Tasks
{
    /// <summary>
    /// Started by the billing API for each database: when email alerts for the agent service
    /// health are on, once per catch-up period (setting AgentServiceHealthNotificationCatchupHours)
    /// queues an email to the admin addresses naming the billing agents that are stopped, in
    /// error, or have not reported within that period, and records the time it checked.
    /// </summary>
    public class BillingAgenServiceHealthMonitorScheduledTask : ScheduledTaskBase
    {
        private readonly CABillingRepoFactory _factory;

        public BillingAgenServiceHealthMonitorScheduledTask(DatabaseSetting dbSetting)
            : base("BillingAgenServiceHealthMonitorScheduledTask", TimeSpan.FromMinutes(15))
        {
            _factory = new CABillingRepoFactory(dbSetting);
        }

        public override void Process()
        {
            using (var db = _factory.Create())
            {
                var settings = new SettingsReader(db.GetAppSettings().ToList());
                if (!new MiscSettings(settings).ShouldSendEmailAlertForAgentServiceHealthStatus)
                    return;

                var now = DateTime.UtcNow;
                // A missing setting gives 2 hours through the ?? fallback, and 2 is also the
                // fallback value handed to TryParseInt.
                var catchupHours = db.GetAppSetting(GroupConstants.EmailNotification, Constants.AgentServiceHealthNotificationCatchupHours)?.Value.TryParseInt(2) ?? 2;
                DateTime lastProcessed;
                // The time is read with the invariant culture it is written with. A missing or
                // unreadable value lets the check run.
                if (DateTime.TryParse(db.GetAppSetting(GroupConstants.EmailNotification, Constants.AgentServiceHealthScheduledTaskLastProcessedTime)?.Value,
                        CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastProcessed)
                    && now - lastProcessed < TimeSpan.FromHours(catchupHours))
                    return;

                // An agent counts as unhealthy when its status is Error or Stopped, or when it has
                // not reported within the catch-up period. With catch-up 2 and a check at 12:00,
                // an agent last updated at 9:59 is included.
                var unhealthy = db.GetAgents()
                    .Where(a => a.Status == AgentStatusEnum.Error || a.Status == AgentStatusEnum.Stopped || a.LastUpdatedTime < now.AddHours(-catchupHours))
                    .ToList();
                var notifications = new NotificationsSettings(settings);
                // No email is queued when every agent is healthy or no admin address is set, but
                // the check time below is still recorded.
                if (unhealthy.Count > 0 && !string.IsNullOrWhiteSpace(notifications.AdminEmailIds))
                {
                    db.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem
                    {
                        From = notifications.SMTPUser,
                        To = notifications.AdminEmailIds,
                        Subject = "Usage and Billing agent service health",
                        EmailBody = "The following billing agents are not running or have not reported in the last " + catchupHours + " hours:<br/>" +
                            string.Join("<br/>", unhealthy.Select(a => $"{a.ComputerName} ({a.AgentType}): {a.Status}, last update {a.LastUpdatedTime:u}")),
                        ContentType = "text/html",
                        Status = DispatchStatus.New,
                        CreatedTimestamp = now,
                    });
                }

                // Written after every check that passes the gates, so the next email waits a full
                // catch-up period even when nothing was sent.
                db.AddOrUpdateAppSetting(new AppSettingInfo
                {
                    Group = GroupConstants.EmailNotification,
                    Key = Constants.AgentServiceHealthScheduledTaskLastProcessedTime,
                    Value = now.ToString(CultureInfo.InvariantCulture),
                    LastUpdatedTime = now,
                });
                // One save stores both the email and the check time.
                db.SaveChanges();
            }
        }
    }
}
