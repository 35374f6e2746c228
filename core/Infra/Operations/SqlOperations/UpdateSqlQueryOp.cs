/*
 * Runs a query for its side effects only. It takes its input from SqlQueryOp, resolving the query
 * and the connection in the same way, but reads no rows and writes no CSV file. Success carries no
 * message, and OutputCsvFileName is inherited but not used here.
 */
using SelbeLix.Infra.Operations.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace SelbeLix.Infra.Operations.SqlOperations
{

    public class UpdateSqlQueryOp : SqlQueryOp
    {
        #region Constructor
        public UpdateSqlQueryOp(JsonParameters inputParameters) : base(inputParameters) { }
        #endregion

        #region OperationMethods

        public override OperationResult Execute()
        {
            // Only server and database are required, matching the check in SqlQueryOp.
            if (string.IsNullOrEmpty(SqlDbServer) || string.IsNullOrEmpty(SqlDbName)) return OperationResult.GetCompletedWithError("Invalid arguments. One or more arguments are empty");

            String query = SqlQuery;
            // The .sql handling matches SqlQueryOp: a missing file is retried under DRSFiles, and
            // if none is found the path text itself becomes the query.
            if (SqlQuery.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
            {
                if (!File.Exists(SqlQuery))
                {
                    var fileName = Path.GetFileName(SqlQuery);
                    SqlQuery = Path.Combine("DRSFiles", fileName);
                }

                if (File.Exists(SqlQuery))
                    query = File.ReadAllText(SqlQuery);
            }
            string processedQuery = GetProcessedQuery(query);

            SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder() { DataSource = SqlDbServer, InitialCatalog = SqlDbName };

            bool integratedSecurity = false;
            // Any text other than "true" or "false" leaves integrated security off, so a SQL login
            // is used.
            Boolean.TryParse(IsIntegratedSecurity, out integratedSecurity);
            if (!integratedSecurity)
            {
                sqlConnStrBuilder.UserID = SqlDbUserName;
                sqlConnStrBuilder.Password = SqlDbPassword;
            }
            sqlConnStrBuilder.IntegratedSecurity = integratedSecurity;

            SqlConnection sqlConn = new SqlConnection(sqlConnStrBuilder.ConnectionString);
            SqlCommand command = new SqlCommand();
            command.CommandText = processedQuery;
            command.CommandType = CommandType.Text;
            command.Connection = sqlConn;

            sqlConn.Open();
            // The statement runs when the reader is opened, and the returned rows are never read.
            // Closing the connection below also closes the reader.
            command.ExecuteReader();
            
            sqlConn.Close();            

            // Success is returned with a null message, so callers get no affected-row count.
            return OperationResult.GetSuccess(null);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}
