/*
 * Runs the billing command-line tool. It prints a banner and installs a certificate check that
 * accepts a server certificate only when the platform reports no SSL policy error. It then
 * registers each command group with a ToolUtil and hands the raw arguments to it for dispatch. Any
 * exception that escapes a command is written in red through CommandLineBase.Log. The console
 * colours are reset whether the command succeeded or threw.
 */
using System;
using SelbeLix.Common.CommandLineParser;
using System.Net.Http;
using Newtonsoft.Json;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Migrations;
using SelbeLix.WAP.Billing.Persistence.Sql;

using System.IO;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.License;

namespace SelbeLix.Billing.Tool
{
    class Program
    {
        static void Main(string[] args)
        {

            // Prints the executable's own file name as a banner before any command runs.
            Console.WriteLine(Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            Console.WriteLine("Copyright (©) Example Software LLC 2015 - 2019");
            Console.WriteLine("---------------------------------------");

            // The try also covers the callback registration and every AddTool constructor, so a
            // failure while building a command group is reported the same way as a failure while
            // running one.
            try
            {
                // Validate Server SSL certificate
                System.Net.ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;

                var tools = new ToolUtil();
                tools.AddTool(new UtilCommands());
                tools.AddTool(new SqlCommands());
                tools.AddTool(new UserMigrationFromWAPToWHMCS());
                tools.AddTool(new BillingApiCommands());
                tools.AddTool(new BillingApiSubscriptionCommands());
                tools.AddTool(new BillingApiUsageCollectionCommands());
                tools.AddTool(new TierDiscountCommands());
                tools.AddTool(new BillingAppSettingsCommands());
                tools.AddTool(new AzureUsageCommands());
                tools.AddTool(new CSPLicenseCostUpdateCommands());
                tools.AddTool(new CommvaultUsageCommands());
                tools.AddTool(new VConnectUsageApiCommands());
                tools.AddTool(new AzureStackApiCommands());
                tools.AddTool(new AzureStackUsageCommands());
                tools.AddTool(new CspAzureUsageCommands());
                tools.AddTool(new ApiBuildVerificationTestCommands());
                tools.AddTool(new AwsUsageCommands());
                // Order of AddTool decides registration order. Commands are dispatched from args
                // by ToolUtil.
                tools.Main(args);
            }
            catch (Exception ex)
            {
                // Interpolating the exception uses its ToString, which includes the type, message,
                // stack trace and any inner exceptions, not only the message.
                string errorMsg = $"Error executing command.\nException:\n{ex}";
                CommandLineBase.Log(errorMsg, ConsoleColor.Red);
            }
            finally
            {
                // Resets colours that commands set and may leave unreset on exit, for example
                // after AddAppSetting.
                Console.ResetColor();
            }
        }


        /// <summary>
        /// This is attached with += to a static ServicePointManager property, so it stays in force
        /// for the rest of the process and applies to every connection validated through that
        /// mechanism, not just one command.
        /// </summary>
        private static bool ServerCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Any name mismatch, untrusted chain or missing certificate rejects the connection.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

    }
}
