/*
 * Checks WAP database server credentials before they are saved. On WAP builds, Validate opens a
 * real SQL connection built from the submitted values, and any failure stops the base Persist from
 * storing them.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.CommonServices.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class WapServerInfoGroupHandler : SettingsGroupHandlerBase<WapServerInfo>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "WAP SERVER",
                Description = "",
                HelpText = "<p>Enter the WAP Database Server Credentials</p>"
            };
        }

        protected async override Task<bool> Validate(WapServerInfo settingsIn)
        {
            // On builds where IsWap is false, the connection test is skipped entirely and the
            // input is accepted as submitted.
            if (BillingBuildConfigurationHelper.IsWap())
            {
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = settingsIn.WapServer,
                    InitialCatalog = "Microsoft.MgmtSvc.Usage",
                    IntegratedSecurity = settingsIn.IsIntegratedSecurity
                };

                // With integrated security the Windows identity of the process is used, so the
                // user name and password are only set for SQL authentication.
                if (!settingsIn.IsIntegratedSecurity)
                {
                    builder.UserID = settingsIn.WapServerUserName;
                    builder.Password = settingsIn.WapServerPassword;
                }
                SqlConnection conn = new SqlConnection(builder.ConnectionString);
                // A successful open and close is the whole test. Any exception is rethrown as
                // SelbeLixOpError carrying the driver's message, so Validate never returns false
                // here.
                try {
                    conn.Open();
                    conn.Close();
                } catch (Exception ex) {
                    throw new SelbeLixOpError("Invalid Database settings. Error: " + ex.Message);
                }
                
            }

            return true;
        }
    }
}
