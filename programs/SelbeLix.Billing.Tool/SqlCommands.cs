/*
 * Runs SQL against a SQL Server database, either script text, a script file, or embedded resource
 * scripts with placeholders filled in. ExecuteSql first resolves a connection string from the
 * switches or from the DefaultConnection config entry. It shows the target and waits for Enter
 * unless prompts are skipped, then runs the script through an SMO server connection. Result sets
 * are printed or exported to CSV, and non-queries print the affected-row count. The remaining
 * commands validate their inputs, substitute them into a resource script and hand that script to
 * ExecuteSql.
 */
namespace SelbeLix.Billing.Tool
{
    using SelbeLix.Common.CommandLineParser;
    using Microsoft.SqlServer.Management.Smo;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.SqlServer.Management.Common;

    public class SqlCommands : CommandLineBase
    {
        [CommandLineSwitch]
        public string ConnectionString { get; set; }

        [CommandLineSwitch]
        public string DbServer { get; set; }

        [CommandLineSwitch]
        public string DbUserName { get; set; }

        [CommandLineSwitch]
        public string DbPassword { get; set; }

        [CommandLineSwitch]
        public string DbName { get; set; }

        [CommandLineSwitch]
        public bool IsIntegratedSecurity { get; set; }

        /// <summary>
        /// Parsed from the resolved ConnectionString in ExecuteSql. It is used only to display the
        /// server, user, database and integrated-security setting before running.
        /// </summary>
        private SqlConnectionStringBuilder DefaultConnection { get; set; }

        /// <summary>
        /// hasResults chooses ExecuteWithResults, whose tables are printed or exported, over
        /// ExecuteNonQuery, which prints only the affected-row count. When isScriptFile is set,
        /// script is treated as a path and the file's text is run.
        /// </summary>
        [CommandLine(Group = "Sql")]
        public void ExecuteSql(string script, bool hasResults = true, bool isScriptFile = false)
        {
            // Inherit values from config file if blank
            if (string.IsNullOrEmpty(DbServer))
            {
                // With no DbServer, an explicit ConnectionString switch wins. The config entry
                // DefaultConnection is used only when that switch is empty, and a missing entry
                // leaves null, which fails the check below.
                if (string.IsNullOrEmpty(this.ConnectionString))
                {
                    this.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"]?.ToString();
                }
            }
            else
            {
                // A DbServer switch replaces any ConnectionString switch, and the string is built
                // from the separate switches. A blank user, password or database is left unset on
                // the builder.
                var builder = new SqlConnectionStringBuilder();
                builder.DataSource = DbServer;
                if (!string.IsNullOrEmpty(DbUserName))
                    builder.UserID = DbUserName;
                if (!string.IsNullOrEmpty(DbPassword))
                    builder.Password = DbPassword;
                if (!string.IsNullOrEmpty(DbName))
                    builder.InitialCatalog = DbName;
                builder.IntegratedSecurity = IsIntegratedSecurity;
                this.ConnectionString = builder.ToString();
            }            

            // This is the only failure that throws out of ExecuteSql, and it happens before any
            // prompt or execution.
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                Log("Required parameters not found.", ConsoleColor.Red);
                throw new Exception("Required parameters not found.");
            }

            DefaultConnection = new SqlConnectionStringBuilder(this.ConnectionString);

            Log($"{DateTime.Now}: Executing On " +
                $"\r\n\tDb Server: '{DefaultConnection.DataSource}' " +
                $"\r\n\tUser: '{DefaultConnection.UserID}' " +
                $"\r\n\tDatabase: '{DefaultConnection.InitialCatalog}' " +
                $"\r\n\tIsIntegratedSecurity: '{DefaultConnection.IntegratedSecurity}'", ConsoleColor.Yellow);

            // IsSkipPrompts lets unattended runs go straight to execution.
            if (!this.IsSkipPrompts)
            {
                PressEnterToContinue("Press enter to continue. Ctrl + C to abort.");
            }

            try
            {
                var scriptContent = script;

                // A missing script file is logged and the method returns without running anything
                // or throwing.
                if (isScriptFile)
                {
                    if (!File.Exists(script))
                    {
                        Log($"ERROR: Script File '{script}' does not exist.", ConsoleColor.Red);
                        return;
                    }

                    Log($"{DateTime.Now}: Script File: '{script}'", ConsoleColor.Yellow);

                    scriptContent = File.ReadAllText(script);
                }
                else
                {
                    Log($"{DateTime.Now}: Script: '{script}'", ConsoleColor.Yellow);
                }

                ServerConnection connection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(this.ConnectionString));
                Server server = new Server(connection);

                // The first logged duration covers only the query. The second, taken after
                // printing or exporting, covers both.
                if (hasResults)
                {
                    Log($"{DateTime.Now}: Executing...", ConsoleColor.White);
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    DataSet dataSet = server.ConnectionContext.ExecuteWithResults(scriptContent);
                    Log($"{DateTime.Now}: Execution Completed. Duration: {stopWatch.Elapsed} \r\n", ConsoleColor.White);

                    foreach (DataTable t in dataSet.Tables)
                    {
                        if (this.ExportToCsv)
                        {
                            this.ExportDataTableToCsv(t);
                        }
                        else
                        {
                            System.Console.WriteLine($"\r\n*******************************************\r\n");

                            System.Console.WriteLine($"Table : {t.TableName}");

                            System.Console.WriteLine($"*******************************************\r\n");

                            foreach (DataRow row in t.Rows)
                            {
                                System.Console.WriteLine($"===========================================");

                                foreach (DataColumn col in row.Table.Columns)
                                {
                                    System.Console.WriteLine($"{col.ColumnName} = {row[col]}");
                                }

                                System.Console.WriteLine($"===========================================\r\n");

                            }
                        }
                    }

                    Log($"{DateTime.Now}: Completed. Duration: {stopWatch.Elapsed} \r\n", ConsoleColor.White);

                    stopWatch.Stop();
                }
                else
                {
                    int numAffected = server.ConnectionContext.ExecuteNonQuery(scriptContent);

                    System.Console.WriteLine($"*******************************************");

                    System.Console.WriteLine($"ExecuteNonQuery Result : {numAffected}");

                    System.Console.WriteLine($"*******************************************\r\n");
                }

            }
            catch (Exception ex)
            {
                // Errors inside the try, from SQL, file reading or CSV export, are logged in full
                // and not rethrown. Callers such as the commands below therefore return normally.
                string errorMessage = "Exception occured during query execution. Please check the details below. Contact SelbeLix Support if unable to resolve.";
                Log(errorMessage, ConsoleColor.Red);

                Log("Exception:\n" + ex, ConsoleColor.White);
            }
        }

        /// <summary>
        /// Runs as a non-query, so only the affected-row count is printed.
        /// </summary>
        [CommandLine(Group = "Sql")]
        public void RebuildIndexForAllTables()
        {
            ExecuteSql(Resource.RebuildIndexForAllTables, false, false);
        }

        /// <summary>
        /// startTime must parse as a date. If so, its original text replaces every "_startTime" in
        /// the resource script; otherwise an error is logged and nothing runs.
        /// PurgeProcessedRecords and PurgeRecords follow the same steps with their own scripts.
        /// </summary>
        [CommandLine(Group = "Sql")]
        public void ResetUsageCostForMAS(string startTime)
        {
            if (!IsValidDate(startTime, "startTime"))
                return;

            var script = Resource.ResetUsageCostForMAS;

            script = script.Replace("_startTime", startTime);

            ExecuteSql(script, false, false);
        }

        [CommandLine(Group = "Sql")]
        public void PurgeProcessedRecords(string startTime)
        {
            if (!IsValidDate(startTime, "startTime"))
                return;

            var script = Resource.PurgeProcessedRecords;

            script = script.Replace("_startTime", startTime);

            ExecuteSql(script, false, false);
        }

        [CommandLine(Group = "Sql")]
        public void PurgeRecords(string startTime)
        {
            if (!IsValidDate(startTime, "startTime"))
                return;

            var script = Resource.PurgeRecords;

            script = script.Replace("_startTime", startTime);

            ExecuteSql(script, false, false);
        }

        /// <summary>
        /// Uses the default hasResults, so any rows the script returns are printed or exported.
        /// </summary>
        [CommandLine(Group = "Sql")]
        public void UpdateExternalSubscriptionIds()
        {
            ExecuteSql(Resource.UpdateExternalSubscriptionIds);
        }

        /// <summary>
        /// Needs both OldConnection and DefaultConnection in the config file. Only their database
        /// names are inserted for &lt;%OldDB%&gt; and &lt;%NewDB%&gt;. The script itself runs on
        /// whatever connection ExecuteSql resolves.
        /// </summary>
        [CommandLine(Group = "Sql")]
        public void CopyMetadata()
        {
            var script = Resource.CopyMetadata;
            var oldDb = ConfigurationManager.ConnectionStrings["OldConnection"]?.ToString();
            var newDb = ConfigurationManager.ConnectionStrings["DefaultConnection"]?.ToString();

            if (string.IsNullOrEmpty(oldDb) || string.IsNullOrEmpty(newDb))
            {
                // When both entries are missing, only OldConnection is named in the message.
                Log("ERROR: '" + (string.IsNullOrEmpty(oldDb) ? "OldConnection" : "DefaultConnection") + "' is not specified in 'SelbeLix.Billing.Tool.exe.config' file.", ConsoleColor.Red);
                return;
            }

            var builderOld = new SqlConnectionStringBuilder(oldDb);
            var builderNew = new SqlConnectionStringBuilder(newDb);

            script = script.Replace("<%NewDB%>", builderNew.InitialCatalog);
            script = script.Replace("<%OldDB%>", builderOld.InitialCatalog);

            ExecuteSql(script, false, false);
        }

        [CommandLine(Group = "Sql")]
        public void UpdateLastUsageIdForBillingAggregators()
        {
            ExecuteSql(Resource.UpdateLastUsageIdForBillingAggregators, false, false);
        }

        /// <summary>
        /// All three inputs are checked before any substitution. The subscription ID must parse as
        /// a long or a GUID, so "12345" passes and "abc" is rejected. The results are printed or
        /// exported.
        /// </summary>
        [CommandLine(Group = "Sql")]
        public void GetRawDataForSubscription(string startTime, string endTime, string subscriptionId)
        {
            if (!IsValidDate(startTime, "startTime") || !IsValidDate(endTime, "endTime") || !IsValidId(subscriptionId, "subscriptionId"))
                return;

            var script = Resource.RawUsageCollectionQuery;

            script = script.Replace("_startTime", startTime);
            script = script.Replace("_endTime", endTime);
            script = script.Replace("_subscriptionId", subscriptionId);

            ExecuteSql(script);
        }

        /// <summary>
        /// Accepts whatever DateTime.TryParse accepts under the current culture. Callers substitute
        /// the caller's text, not the parsed value.
        /// </summary>
        private static bool IsValidDate(string value, string name)
        {
            DateTime parsed;
            if (DateTime.TryParse(value, out parsed))
                return true;

            Log($"ERROR: '{name}' is not a valid date.", ConsoleColor.Red);
            return false;
        }

        private static bool IsValidId(string value, string name)
        {
            long number;
            Guid guid;
            if (long.TryParse(value, out number) || Guid.TryParse(value, out guid))
                return true;

            Log($"ERROR: '{name}' is not a valid id.", ConsoleColor.Red);
            return false;
        }

        /// <summary>
        /// The file name is ExportToFileName's name and extension, or "Export" and ".csv" when it
        /// is unset, with the table name and a local timestamp between them. For example, "out.txt"
        /// and table "Table" give out-Table-yyyyMMddHHmmffff.txt in the working directory.
        /// </summary>
        private void ExportDataTableToCsv(DataTable t)
        {
            var fileSuffix = "-" + t.TableName + "-" + DateTime.Now.ToString("yyyyMMddHHmmffff");
            var fileName = string.IsNullOrEmpty(this.ExportToFileName) ? "Export" : Path.GetFileNameWithoutExtension(this.ExportToFileName);
            var fileExtension = string.IsNullOrEmpty(this.ExportToFileName) ? ".csv" : Path.GetExtension(this.ExportToFileName);
            var fileToCreate = fileName + fileSuffix + fileExtension;
            Console.WriteLine("Exporting to '" + fileToCreate + "'");
            long rowCount = 0;
            // The header row holds the column names. Each data row starts on a new line with every
            // value in double quotes. Every field, header included, is followed by a comma.
            using (StreamWriter textWriter = new StreamWriter(fileToCreate))
            {
                foreach (DataColumn col in t.Columns)
                {
                    textWriter.Write(col.ColumnName + ",");
                }
                foreach (DataRow row in t.Rows)
                {
                    // Counted per written row for the summary message.
                    rowCount++;
                    textWriter.WriteLine();
                    foreach (DataColumn col in row.Table.Columns)
                    {
                        textWriter.Write($"\"{row[col]}\",");
                    }
                }
            }

            Console.WriteLine($"Exported '{rowCount}' rows to '{fileToCreate}'");
        }
    }
}
