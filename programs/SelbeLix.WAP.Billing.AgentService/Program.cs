/*
 * Chooses one of four run modes from the command-line arguments and returns a process exit code. A
 * single "registerlog", "service" or "commandline" argument (any letter case) selects event-source
 * registration, a Windows service run, or an interactive console run of the agent. Both the
 * service and console runs drive an AgentServiceLifeCycleHandler through OnStart and then OnStop.
 * Any other arguments run the usage aggregator directly, optionally against simulated data, until
 * Enter is pressed.
 */
namespace SelbeLix.WAP.Billing.AgentService
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Persistence.Sql;
    using SelbeLix.WAP.Billing.UsageAggregator;
    using SelbeLix.WAP.Billing.UsageAggregator.Simulation;
    using SelbeLix.WAP.Common;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceProcess;
    using System.Threading;

    /// <summary>
    /// Entry point to the billing agent service running under local service.
    /// </summary>
    internal static class Program
    {
        private const string RunAsServiceToken              = "service";
        private const string RunAgentServiceCommandLine     = "commandline";
        private const string RegisterLogToken               = "registerlog";
        private const string UseSimulationToken             = "usesimulationsource";
        private const string UseDBStateManagerToken         = "usedbstatemanager";


        /// <summary>
        /// Entry point for script to be run as local service.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns>Exit code</returns>
        private static int Main(string[] args)
        {
            // Registration only creates the event source when it is absent, so running this mode
            // twice succeeds and still returns 0.
            if (args.Length == 1 && string.Equals(args[0], RegisterLogToken, StringComparison.OrdinalIgnoreCase))
            {
                if (!System.Diagnostics.EventLog.SourceExists("SelbeLix.WAP.Billing.Core"))
                {
                    EventLog.CreateEventSource("SelbeLix.WAP.Billing.Core", "SelbeLix-WAP-Billing");
                }

                Console.WriteLine("LogRegistered", "SelbeLix-WAP-Billing");
                return 0;
            }

            if (args.Length == 1 && string.Equals(args[0], RunAsServiceToken, StringComparison.OrdinalIgnoreCase))
            {
                Log.WriteInfo("SelbeLix.WAP.Billing.Core", "RunningAsService");
                // ServiceBase.Run blocks until the service control manager stops the service, so
                // the return below runs only after shutdown.
                ServiceBase.Run(new BillingAgentService());
                return 0;
            }

            ManualResetEvent shutdownEvent = new ManualResetEvent(false);

            if (args.Length == 1 && string.Equals(args[0], RunAgentServiceCommandLine, StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Starting Agent Service in Command Line Mode...This may take few minutes to start.");
                // These Log settings come before the handler is built, so its startup messages go
                // to the console instead of the event log.
                Log.Writer = Console.Out;
                Log.IsSkipWritingToEventLog = true;
                Log.WriteInfo("SelbeLix.WAP.Billing.Core", "RunAgentServiceCommandLine");
                AgentServiceLifeCycleHandler handler = new AgentServiceLifeCycleHandler(nameof(BillingAgentService), new AgentEventLogger());
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                handler.OnStart();
                // Startup is timed separately from the total run, which is reported after OnStop.
                TimeSpan startTime = stopwatch.Elapsed;
                Console.WriteLine($"Started Agent Service in '{startTime}'. Type Exit to stop.");

                while (true)
                {
                    string userInput = Console.ReadLine();
                    // Only "exit" in any letter case ends the loop; blank and other input just
                    // print the elapsed time again.
                    if (!string.IsNullOrWhiteSpace(userInput) && userInput.Equals("exit", StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }

                    Console.WriteLine($"Agent Service Running. Elapsed: '{stopwatch.Elapsed}' Type Exit to stop.");
                }

                Console.WriteLine("Agent Service Stopping...");
                handler.OnStop();
                Console.WriteLine("Agent Service Stopped");
                stopwatch.Stop();
                Console.WriteLine($"Agent Service Ran for: '{stopwatch.Elapsed}'.");
                return 0;
            }

            // These two lines sit outside the try block, so a missing "DefaultConnection" setting
            // or a constructor failure is not turned into exit code 1.
            DatabaseSetting databaseSetting = PersistenceFactoryForBillingAgent.GetDatabaseSettingFromWebConfig("DefaultConnection");
            UsageAggregatorMain usageAggregatorMain = new UsageAggregatorMain(typeof(UsageAggregatorMain).Name, new CABillingRepoFactory(databaseSetting), isDbInitialized: false);

            try
            {
                bool useSimulationSource = false;
                bool useDBStateManager = false;
                // Without the simulation token both flags stay false, so Start runs with neither
                // simulation nor the DB state manager.
                if (args.Length >= 1 && string.Equals(args[0], UseSimulationToken, StringComparison.OrdinalIgnoreCase))
                {
                    useSimulationSource = true;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("WARNING!! Running with Simulation Source. Billing Data may get corrupted and lead to unintended costs.");
                    Console.ResetColor();
                    Console.WriteLine("Enter Yes to Proceed or No to exit: ");
                    string userInput = Console.ReadLine();

                    // Any answer other than "yes" (case-insensitive), including empty input, exits
                    // with code 0 before anything is started.
                    if (string.IsNullOrEmpty(userInput) || userInput.ToLowerInvariant() != "yes")
                    {
                        Console.WriteLine("Exit!");
                        return 0;
                    }

                    // After confirmation the DB state manager is on by default, and a second
                    // argument equal to "usedbstatemanager" turns it off.
                    useDBStateManager = true;
                    if (args.Length >= 2 && string.Equals(args[1], UseDBStateManagerToken, StringComparison.OrdinalIgnoreCase))
                    {
                        useDBStateManager = false;
                    }

                    SimulationSettings.SampleUsageRecordsDir = Environment.CurrentDirectory;
                    SimulationSettings.SubscriptionsFilePath = Path.Combine(Environment.CurrentDirectory, "SimulationSubscriptions.csv");
                    // The simulated window ends two hours before now (UTC) and spans seven days,
                    // so at 12:00 it runs from 10:00 seven days earlier to 10:00 today.
                    SimulationSettings.EndTime = DateTime.UtcNow.AddHours(-2);
                    SimulationSettings.StartTime = SimulationSettings.EndTime.AddDays(-7);
                }

                usageAggregatorMain.Start(useSimulationSource, useDBStateManager, true);
            }
            catch (Exception e)
            {
                // An exception thrown while Start runs is printed in full and yields exit code 1
                // without calling Stop.
                Console.WriteLine("EncounteredErrors");
                Console.WriteLine("ErrorDetails: {0}", e.ToString());
                return 1;
            }

            // The aggregator keeps running until Enter is pressed, and then Stop is called before
            // exiting with code 0.
            Console.Write("PressEnter");
            Console.ReadLine();

            Console.WriteLine("ShuttingDown");
            usageAggregatorMain.Stop();

            return 0;
        }
    }
}
