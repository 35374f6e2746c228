/*
 * Checks that add-on deletion follows the billing service's add-on settings, using the WAP admin
 * management client against a local endpoint. A plan and a subscription are created, and two
 * add-ons are subscribed to it. One has a billing-service quota that sets IsAllowedToDeleteAddOn
 * to false; the other has only another service's quota.
 */
using System;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.Billing.WAP.Quota;
using Xunit;

namespace SelbeLix.Tests
{
    // The add-on quota validator (AddOnQuotaValidator) over the WAP admin API stand-in: the billing service's add-on settings decide.
    public class BillingQuotaTests
    {
        [Fact]
        public void AddOnDeletion_IsRefusedWhenTheBillingSettingBlocksIt_AndAllowedForALegacyAddOn()
        {
            var admin = new AdminManagementClient(new Uri("http://127.0.0.1:30004/"), null);
            var plan = admin.CreatePlanAsync(new Plan { DisplayName = "Quota plan" }).Result;
            var subscriptionId = admin.ProvisionSubscriptionAsync(new AzureProvisioningInfo { PlanId = plan.Id, FriendlyName = "quota-sub" }).Result.SubscriptionID;

            var blocked = new PlanAddOn { DisplayName = "Blocked add-on" };
            var billingQuota = new ServiceQuota { ServiceName = "selbelix-billing" };
            billingQuota.Settings.Add(new ServiceQuotaSetting { Key = "IsAllowedToDeleteAddOn", Value = "false" });
            blocked.ServiceQuotas.Add(billingQuota);
            var legacy = new PlanAddOn { DisplayName = "Legacy add-on" };
            legacy.ServiceQuotas.Add(new ServiceQuota { ServiceName = "systemcenter" });
            foreach (var addOn in new[] { blocked, legacy })
                admin.SubscribeToAddOn(subscriptionId, new PlanAddOnReference { AddOnId = admin.CreateAddOnAsync(addOn).Result.Id }).Wait();

            var validator = new AddOnQuotaValidator(admin, null);

            // The false setting refuses deletion of the first add-on. The second carries no
            // billing-service setting, so it is allowed.
            Assert.False(validator.IsAllowAddOnDeletion(subscriptionId, blocked.Id, false));
            Assert.True(validator.IsAllowAddOnDeletion(subscriptionId, legacy.Id, false));
        }
    }
}
