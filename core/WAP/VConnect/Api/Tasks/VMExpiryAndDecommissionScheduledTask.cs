/*
 * Scheduled task that, while the VM expiry feature is enabled, walks every subscription not marked
 * deleted and each of its VMs in the Created state, moving each VM through an expiry lifecycle: up
 * to two warning mails, then an expiry mail with a power-off, and then, if decommissioning is
 * enabled, a decommission warning followed by deletion. Progress is kept in flags stored as VM
 * custom properties, so each run picks up where the last one stopped. DoProcess opens one
 * repository context and passes it to the mail and decommission helpers, which save their flag
 * changes through it.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.VMWare.Operations;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SelbeLix.WAP.VConnect.Api.Tasks

{
    public class VMExpiryAndDecommissionScheduledTask : VConnectScheduledTaskBase
    {
        static TimeSpan _interval;
        /// <summary>
        /// Read lazily from the VMExpiryScheduledTaskTimerInterval app setting, in minutes, falling
        /// back to 360 (six hours) when the setting is missing or not a number; a configured value
        /// of 0 leaves the field at zero, so the setting is read again on each access.
        /// </summary>
        static TimeSpan interval
        {
            get
            {
                if (_interval == TimeSpan.Zero)
                {
                    double minutes;
                    if (!double.TryParse(SelbeLix.WAP.Common.Utils.TryGetAppSetting("VMExpiryScheduledTaskTimerInterval", ""), out minutes))
                        minutes = 360.0; //60 minutes * 6
                    _interval = TimeSpan.FromMinutes(minutes);
                }

                return _interval;
            }
        }

        public VMExpiryAndDecommissionScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, "VMExpiryAndDecommissionScheduledTask", interval)
        { }

        public override void DoProcess()
        {
            using (var context = _repositoryFactory.Create())
            {
                // When the expiry feature is off, nothing is checked, including decommissioning.
                if (!context.IsShowVMExpiryFeature())
                {
                    return;
                }
                bool isDecommissionEnabled = context.IsShowVMDecommissionFeature();
                DateTime currentDate = DateTime.UtcNow;
                // The filter keeps subscriptions whose IsDeleted is false or null; ToList loads
                // them before the loop so the context can be saved inside it.
                foreach (var subscription in context.Subscriptions.Where(s => s.IsDeleted != true).ToList())
                {
                    try
                    {
                        // Subscriptions with auto-renew turned on are skipped; a missing or
                        // unparsable property counts as false.
                        if ((subscription.GetCustomProperty("IsVMAutoRenewEnabled")?.TryParseBool()).GetValueOrDefault()) continue;
                        // The four day thresholds are per-subscription custom properties; an empty
                        // string later disables the matching step.
                        string vmExpiryWarning1Days = subscription.GetCustomProperty("VMExpiryWarningNotification1Days")?.ToString() ?? "";
                        string vmExpiryWarning2Days = subscription.GetCustomProperty("VMExpiryWarningNotification2Days")?.ToString() ?? "";
                        string vmDecommissionDays = subscription.GetCustomProperty("VMDecommissionDays")?.ToString() ?? "";
                        string vmDecommissionWarningNotificationDays = subscription.GetCustomProperty("VMDecommissionWarningNotificationDays")?.ToString() ?? "";
                        var subscriptionAdmin = subscription.AdminId;
                        foreach (var vmconfig in context.VMConfigDatas.Where(v => (int)v.CurrentState == (int)ResourceConfigState.Created && v.SubscriptionId == subscription.SubscriptionId).ToList())
                        {
                            try
                            {
                                // An expired VM is only looked at again when decommissioning is
                                // enabled, since power-off and the expiry mail have already
                                // happened.
                                var isExpired = (vmconfig.GetCustomProperty("IsVMExpired")?.TryParseBool()).GetValueOrDefault();
                                if (isExpired && !isDecommissionEnabled)
                                    continue;
                                string expiryDateString = vmconfig.GetCustomProperty("VMExpiryDate");
                                if (!string.IsNullOrEmpty(expiryDateString))
                                {
                                    // The stored expiry date is parsed with the current culture; a
                                    // bad value throws and is handled by the VM-level catch below.
                                    DateTime expiryDate = Convert.ToDateTime(expiryDateString);
                                    if (isExpired && isDecommissionEnabled)
                                    {
                                        CheckDecommissionFeature(context, subscriptionAdmin, expiryDate, vmDecommissionDays, vmDecommissionWarningNotificationDays, vmconfig);
                                    }
                                    if (!isExpired)
                                    {
                                        bool IsWarning1Sent = (vmconfig.GetCustomProperty("IsVMExpiryWarning1Sent")?.TryParseBool()).GetValueOrDefault();
                                        bool IsWarning2Sent = (vmconfig.GetCustomProperty("IsVMExpiryWarning2Sent")?.TryParseBool()).GetValueOrDefault();
                                        double remainingDays = (expiryDate - currentDate).TotalDays;
                                        // The else-if chain sends at most one mail per VM per run,
                                        // in the order warning 1, warning 2, expiry. For example,
                                        // with thresholds 10 and 3 and a VM already past expiry
                                        // with no flags set, warning 1 goes out now, warning 2 on
                                        // the next run, and the expiry mail with power-off on the
                                        // run after that.
                                        if (!string.IsNullOrEmpty(vmExpiryWarning1Days) && remainingDays <= vmExpiryWarning1Days.TryParseInt() && !IsWarning1Sent)
                                        {
                                            SendMailNotification(context, subscriptionAdmin, vmconfig, "IsVMExpiryWarning1Sent", remainingDays);
                                        }
                                        else if (!string.IsNullOrEmpty(vmExpiryWarning2Days) && remainingDays <= vmExpiryWarning2Days.TryParseInt() && !IsWarning2Sent)
                                        {
                                            SendMailNotification(context, subscriptionAdmin, vmconfig, "IsVMExpiryWarning2Sent", remainingDays);
                                        }
                                        else if (expiryDate <= currentDate)
                                        {
                                            // Setting IsVMExpired here moves the VM onto the
                                            // decommission path on later runs.
                                            SendMailNotification(context, subscriptionAdmin, vmconfig, "IsVMExpired", 0);
                                            PowerOffVM(vmconfig);
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("Unable to do VM expiration and Decommission operation for {0}.\nException: {1}.", vmconfig.VMName, ex.Message);
                                if (ex.IsFatal())
                                    throw new SelbeLixOpError(err);
                                EventLogLogger.LogError(err);
                                // The failing VM is skipped, so the remaining VMs and
                                // subscriptions are still processed in this run.
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors outside the per-VM loop, such as reading subscription properties,
                        // end the whole run after logging, so later subscriptions wait for the
                        // next run.
                        string err = string.Format("Unable to do VM expiration and Decommission operation for {0}.\nException: {1}.", subscription.SubscriptionId, ex.Message);
                        if (ex.IsFatal())
                            throw new SelbeLixOpError(err);
                        EventLogLogger.LogError(err);
                        return;
                    }
                }
            }
        }

        
        /// <summary>
        /// A power-off request is sent only for VMs whose connection type is Unknown; for other
        /// types an empty result is returned and no operation is made.
        /// </summary>
        VMOperationResultOut PowerOffVM(VMConfigData vmConfig)
        {
            if (vmConfig.ConnectionType == ConnectionTypeEnum.Unknown)
            {
                var inputVM = new VMOperationInput
                {
                    SubscriptionId = vmConfig.SubscriptionId,
                    VMConfigId = vmConfig.Id,
                    VMName = vmConfig.VMName,
                    Operation = "off"
                };
                return new VSphereOperationsService(_repositoryFactory, true).VMPowerOperation(vmConfig.SubscriptionId, "VMExpiryExecutor", inputVM);
            }

            else
            {
                return new VMOperationResultOut();
            }
        }

        private void SendMailNotification(IVConnectRepository context, string subscriptionAdmin, IVMConfigData vmConfig, string warningCustomString, double remainingDays)
        {
            // The flag is persisted before the mail is sent, so the same step is not chosen again
            // on the next run; Decommissioned sets no flag because the VM is deleted right after.
            if (warningCustomString != "Decommissioned")
            {
                vmConfig.SetCustomProperty(warningCustomString, "true");
                context.SaveChanges();
            }
            string businessType = vmConfig.GetCustomProperty("BusinessUnit") ?? "";
            var tokens = new VMReplacementTokens(vmConfig, businessType);
            tokens.Tags = vmConfig.GetTags().ToList();
            
            // Any other flag name sets the property and saves but sends no mail.
            switch (warningCustomString)
            {
                case "IsVMExpiryWarning1Sent":
                case "IsVMExpiryWarning2Sent":
                    tokens.RemainingVmExpiryDays = this.GetRemainingTimeString(remainingDays);
                    VMExpiryAndDecommissionEmailHelper.SendVMExpiryWarningMail(context, tokens, subscriptionAdmin);
                    return;

                case "IsVMExpired":
                    VMExpiryAndDecommissionEmailHelper.SendVMExpiryMail(context, tokens, subscriptionAdmin);
                    return;

                case "IsDecommissionWarningSent":
                    tokens.RemainingVmDecommissionDays = this.GetRemainingTimeString(remainingDays);
                    VMExpiryAndDecommissionEmailHelper.SendVMDecommissionWarningMail(context, tokens, subscriptionAdmin);
                    return;
                case "Decommissioned":
                    VMExpiryAndDecommissionEmailHelper.SendVMDecommissionMail(context, tokens, subscriptionAdmin);
                    return;
            }
        }

        void CheckDecommissionFeature(IVConnectRepository context, string subscriptionAdmin, DateTime expiryDate, string decommmissionDays, string decommissionWarning, VMConfigData vmConfig)
        {
            bool isDecommissionWarning = (vmConfig.GetCustomProperty("IsDecommissionWarningSent")?.TryParseBool()).GetValueOrDefault();
            DateTime currentDate = DateTime.UtcNow;
            if (string.IsNullOrEmpty(decommmissionDays)) return;

            // Remaining days are counted from the expiry date, not from when the VM was marked
            // expired. For example, with 30 decommission days and expiry 25.5 days ago, 4.5 days
            // remain, which is inside a 7-day warning threshold.
            var remainingDays = decommmissionDays.TryParseInt() - (currentDate - expiryDate).TotalDays;

            // This is not an else branch, so when the warning is still unsent and the deadline has
            // already passed, the warning and the decommission mail go out in the same run.
            if (!string.IsNullOrEmpty(decommissionWarning) && remainingDays <= decommissionWarning.TryParseInt() && !isDecommissionWarning)
            {
                SendMailNotification(context, subscriptionAdmin, vmConfig, "IsDecommissionWarningSent", remainingDays);
            }
            // No flag guards this step, so the mail and deletion repeat on each run while the VM
            // is still returned as Created and expired.
            if (remainingDays <= 0)
            {
                SendMailNotification(context, subscriptionAdmin, vmConfig, "Decommissioned", 0);
                try
                {
                    DecommitVM(vmConfig, context);

                }
                catch (Exception ex)
                {
                    if(ex.IsFatal())
                        throw;
                    // A failed deletion is logged without rethrowing so the VM loop in DoProcess
                    // continues; fatal exceptions still propagate.
                    EventLogLogger.LogError(String.Format("Unable to decommit VM {0}. {1}.", vmConfig.VMName, ex.Message));
                }
            }

        }

        

        public void DecommitVM(VMConfigData vmConfig, IVConnectRepository context)
        {
            if(vmConfig.ConnectionType == ConnectionTypeEnum.Unknown)
            {
                DeleteVMConfigInput deleteVM = new DeleteVMConfigInput();
                deleteVM.SubscriptionId = vmConfig.SubscriptionId;
                deleteVM.VmConfigDataId = vmConfig.Id;
                deleteVM.IsForceDelete = true;
            }
            // The deletion call runs for every connection type, with the forced flag passed as
            // true.
            DeleteVMOp.CallDeleteVm(_repositoryFactory, context, vmConfig, "VMDecommissionExecutor", true);
        }

        /// <summary>
        /// Splits fractional days into whole days, hours and minutes, omitting days and hours that
        /// are not positive; for example 2.5 gives "2day(s) 12hour(s) and 0minute(s)" and 0.25
        /// gives "6hour(s) and 0minute(s)".
        /// </summary>
        private string GetRemainingTimeString(double remainingdays)
        {
            string result = string.Empty;
            TimeSpan span = System.TimeSpan.FromDays(remainingdays);

            if (span.Days > 0)
                result += span.Days + "day(s) ";
            if (span.Hours > 0)
                result += span.Hours + "hour(s) and ";

            return result += span.Minutes + "minute(s)";
        }

    }
        
}
