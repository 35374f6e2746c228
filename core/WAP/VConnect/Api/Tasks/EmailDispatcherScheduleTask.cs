/*
 * Every 120 seconds, outside demo mode and only with valid SMTP settings, this task sends queued
 * notification emails one at a time and records each outcome on its queue row. A static lock keeps
 * overlapping runs from sending the same items, and each item's status is saved as soon as it is
 * known.
 */
using System;
using System.Linq;

using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;

namespace SelbeLix.WAP.VConnect.Api.Tasks
{
    public class EmailDispatcherScheduleTask : VConnectScheduledTaskBase
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(120);
        private static readonly object emailDispatcherLock = new object();

        #region Ctor

        public EmailDispatcherScheduleTask(IVConnectRepositoryFactory repoFactory)
            : base(repoFactory, "EmailDispatcherScheduleTask", Interval)
        {
        }

        #endregion Ctor

        public override void DoProcess()
        {
            if (Utils.IsDemoMode)
            {
                return;
            }

            using (var vconnectDataContext = GetDataContext())
            {
                lock (emailDispatcherLock)
                {
                    var appSettings = vconnectDataContext.GetSmtpAppSettings("MailNotificationSettingsGroup");
                    // Invalid settings end the run with the queue untouched, so queued items wait
                    // until a run finds valid settings.
                    if (!appSettings.IsSettingsValid)
                    {
                        return;
                    }

                    var emailSender = new VConnectEmailNotificationHelper(appSettings);

                    // The cast requires the context from GetDataContext to be a
                    // VConnectDataContext; any other implementation throws InvalidCastException
                    // here.
                    var queueRepository = new EmailDispatcherRepository((VConnectDataContext)vconnectDataContext);
                    var emailInQueue = queueRepository.GetItemsToDispatchFromEmailQueue();

                    var currentTime = DateTime.UtcNow;
                    var errorItemsWaitTime = currentTime - TimeSpan.FromMinutes(5);
                    // Items in Error are retried only once their creation time is more than 5
                    // minutes old; e.g. an item created at 10:00 that failed at 10:01 is skipped
                    // until a run after 10:05, then retried on every later run. ToList lets
                    // SaveChanges run inside the loop.
                    foreach (var queueItem in emailInQueue.Where(qi => qi.Status != EmailDispatchStatusEnum.Error || qi.CreatedTimestamp < errorItemsWaitTime).ToList())
                    {
                        try
                        {
                            emailSender.SendMailNotification(queueItem);

                            queueItem.Status = EmailDispatchStatusEnum.Dispatched;
                            queueItem.LastUpdatedTimestamp = DateTime.UtcNow;
                            queueItem.DispatchTimestamp = DateTime.UtcNow;

                            // Saving per item keeps a later failure from losing the dispatched
                            // state of mails already sent.
                            vconnectDataContext.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                EventLogLogger.LogError($"EmailDispatcher - Error sending email for {queueItem.Id}.\nException: {ex.Message}");
                                // The full exception text is stored on the row so the failure can
                                // be read from the queue itself.
                                queueItem.Status = EmailDispatchStatusEnum.Error;
                                queueItem.LastUpdatedTimestamp = DateTime.UtcNow;
                                queueItem.DispatchErrorMessage = ex.ToString();
                                vconnectDataContext.SaveChanges();
                            }
                            catch (Exception e)
                            {
                                // If even the error state can't be saved, only the log records the
                                // failure and the loop continues with the next item.
                                EventLogLogger.LogError($"EmailDispatcher - Error sending email for {queueItem.Id}.\nException: {e.Message}");
                            }
                        }
                    }
                }
            }
        }
    }
}
