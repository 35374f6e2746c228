/*
 * Runs a SQL script file batch by batch on one open connection. The script is split at lines that
 * contain only GO, parameters are substituted into each batch, and the result is a text summary
 * with the affected-row count of each batch. The connection settings are resolved first, then the
 * file path, then the batches run in file order. Their output goes to both the console and the
 * result.
 */
using SelbeLix.Infra.Operations.Common;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SelbeLix.Infra.Operations.SqlOperations
{
    public class SqlScriptFileExecOp : SqlOpBase
    {

        #region Properties
        /// <summary>
        /// These declarations hide the same-named properties inherited from SqlOpBase, so this
        /// class reads and writes its own copies.
        /// </summary>
        public string SqlDbServer { get; set; }
        public string SqlDbUserName { get; set; }
        public string SqlDbPassword { get; set; }
        public string SqlDbName { get; set; }
        public string IsIntegratedSecurity { get; set; }
        public string SqlScriptFile { get; set; }
        #endregion

        #region Constructor
        public SqlScriptFileExecOp(JsonParameters inputParameters) : base(inputParameters) { }
        #endregion

        #region Operation implementation

        public override OperationResult Execute()
        {
            SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder();
            sqlConnStrBuilder.DataSource = SqlDbServer;
            sqlConnStrBuilder.InitialCatalog = SqlDbName;
            bool integratedSecurity = false;
            Boolean.TryParse(IsIntegratedSecurity, out integratedSecurity);
            if (!integratedSecurity)
            {
                sqlConnStrBuilder.UserID = SqlDbUserName;
                sqlConnStrBuilder.Password = SqlDbPassword;
            }
            sqlConnStrBuilder.IntegratedSecurity = integratedSecurity;

            // As in SqlQueryOp, a missing path is retried under DRSFiles using only the file name.
            // If that also does not exist, ReadAllText throws FileNotFoundException.
            if (!File.Exists(SqlScriptFile))
            {
                var fileName = Path.GetFileName(SqlScriptFile);
                SqlScriptFile = Path.Combine("DRSFiles", fileName);
            }

            // Multiline makes ^ and $ match at line boundaries, so only a line holding GO,
            // optionally surrounded by whitespace and in any letter case, acts as a separator and
            // is dropped. A GO inside other text on a line does not split the script.
            String[] cmds = Regex.Split(File.ReadAllText(SqlScriptFile), "^\\s*GO\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            SqlConnection svrConnection = new SqlConnection(sqlConnStrBuilder.ConnectionString);
            svrConnection.Open();
            StringBuilder sbOut = new StringBuilder();
            foreach (string commandString in cmds)
            {
                // Only empty pieces are skipped, so a piece holding just whitespace still goes
                // through substitution and execution.
                if (!string.IsNullOrEmpty(commandString))
                {
                    var processedCommandString = GetProcessedQuery(commandString);
                    using (SqlCommand command = new SqlCommand(processedCommandString, svrConnection))
                    {
                        // ExecuteNonQuery reports -1 for batches that change no rows, such as DDL
                        // statements.
                        int result = command.ExecuteNonQuery();
                        sbOut.AppendFormat("The Command affected {0} Rows.{1}", result, Environment.NewLine);
                    }
                }
            }
            svrConnection.Close();

            Console.WriteLine(sbOut.ToString());
            return OperationResult.GetSuccess(sbOut.ToString());
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
