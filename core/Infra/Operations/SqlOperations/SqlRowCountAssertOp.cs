/*
 * Runs a query expected to return one integer, such as a COUNT, and checks it against optional
 * minimum and maximum bounds supplied as text. The result is a success or error whose message
 * reports the count and both bounds, with "NA" for any bound that is not set.
 */
using SelbeLix.Infra.Operations.Common;
using System;
using System.Data;
using System.Data.SqlClient;

namespace SelbeLix.Infra.Operations.SqlOperations
{
    public class SqlRowCountAssertOp : SqlOpBase
    {

        #region Properties

        public string SqlQuery { get; set; }
        public string ExpectedMinRowCount { get; set; }
        public string ExpectedMaxRowCount { get; set; }

        #endregion

        #region Constructor
        public SqlRowCountAssertOp(JsonParameters inputParameters) : base(inputParameters) { }
        #endregion

        #region Operation implementation

        public override OperationResult Execute()
        {
            // SqlQuery is used directly as the query text, with no .sql file lookup, unlike
            // SqlQueryOp.
            string query = GetProcessedQuery(SqlQuery);

            //Connection
            SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder() { DataSource = SqlDbServer, InitialCatalog = SqlDbName };
            bool integratedSecurity = false;
            Boolean.TryParse(IsIntegratedSecurity, out integratedSecurity);
            if (!integratedSecurity)
            {
                sqlConnStrBuilder.UserID = SqlDbUserName;
                sqlConnStrBuilder.Password = SqlDbPassword;
            }
            sqlConnStrBuilder.IntegratedSecurity = integratedSecurity;

            int rowCount;
            using (SqlConnection sqlConn = new SqlConnection(sqlConnStrBuilder.ConnectionString))
            using (SqlCommand command = new SqlCommand())
            {
                command.CommandText = query;
                command.CommandType = CommandType.Text;
                command.Connection = sqlConn;
                sqlConn.Open();

                // ExecuteScalar returns the first column of the first row. The cast succeeds only
                // for a SQL int, so a bigint, a NULL or an empty result throws here instead of
                // giving an error result.
                rowCount = (int)command.ExecuteScalar();
            }

            int minValue = -1, maxValue = -1;
            // A bound that is empty or not a number becomes -1, which means no bound. A configured
            // -1 means no bound too.
            if (!int.TryParse(ExpectedMinRowCount, out minValue))
                minValue = -1;
            if (!int.TryParse(ExpectedMaxRowCount, out maxValue))
                maxValue = -1;

            // The minimum is exclusive and the maximum inclusive. With a minimum of 5 and a
            // maximum of 10, a count of 5 fails, 6 and 10 pass, and 11 fails.
            if ((minValue != -1 && rowCount <= minValue) || (maxValue != -1 && rowCount > maxValue))
                return OperationResult.GetCompletedWithError(string.Format("Failed. Count: {0}. Expected Min: {1}, Expected Max: {2}", rowCount,
                                                (minValue < 0 ? "NA" : minValue.ToString()),
                                                (maxValue < 0 ? "NA" : maxValue.ToString())));
            return OperationResult.GetSuccess(string.Format("Count: {0}. Expected Min: {1}, Expected Max: {2}", rowCount, (minValue < 0 ? "NA" : minValue.ToString()), (maxValue < 0 ? "NA" : maxValue.ToString())));
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}
