/*
 * Extra admin verbs that write configuration through the billing admin API. One stores a single
 * key/value app setting, optionally encrypted locally with a passphrase from the application's
 * config file. The other stores the CSP usage-record processor credentials. Inheriting
 * BillingApiCommands gives these verbs the same endpoint and credential switches, plus all of the
 * base verbs.
 */
using System;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using Microsoft.WindowsAzure.Server.Common;
using System.Configuration;

namespace SelbeLix.Billing.Tool
{
    public class BillingAppSettingsCommands: BillingApiCommands
    {
        [CommandLine(Group = "Add AppSettings in database")]
        public void AddAppSetting(string key, string value, string group, bool isEncrypted = false)
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
             // The passphrase is read from the SettingsPassphrase app setting on every call,
             // though it is used only when isEncrypted is true.
             var passphrase = ConfigurationManager.AppSettings["SettingsPassphrase"];
             // With isEncrypted set, the value is replaced by its SymmetricEncrypt form before the
             // request is built, so only the encrypted text is sent.
             if (isEncrypted)
                value = SecurityHelper.SymmetricEncrypt(value, passphrase);

            var appSetting = new AppSettingInfo()
            {
                Key = key,
                Value = value,
                Group = group
            };

            try
            {
                // Wait blocks until the save finishes. A failure prints only the exception
                // message, not the full exception.
                client.AddAppSetting(appSetting).Wait();
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("App setting updated successfully!");
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Updating app setting failed.\n" + ex.Message);
            }
        }

        [CommandLine(Group = "Add AppSettings in database")]
        public void UpdateCspUsageProcessorSettings(string customerId, string subscriptionId, string aadAppId, string aadUserName, string aadPassword)
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);

            // The five arguments map straight onto the settings object, with subscriptionId
            // becoming AzureSubscriptionId; nothing is checked locally before sending.
            var cspSettings = new CspUsageRecordSettings()
            {
                CustomerId = customerId,
                AzureSubscriptionId = subscriptionId,
                AadAppId = aadAppId,
                AadPassword = aadPassword,
                AadUsername = aadUserName
            };

            try
            {
                client.UpdateCspUsageRecordProcessorSettings(cspSettings).Wait();
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Csp Usage Processor Settings updated successfully!");
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Updating Csp Usage Processor Settings failed.\n" + ex.Message);
            }
        }

    }
}
