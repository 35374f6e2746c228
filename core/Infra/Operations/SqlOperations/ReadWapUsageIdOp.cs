/*
 * Computes a usage record id boundary from the WAP usage database. It connects to the server's
 * usage catalog with either SQL or integrated login, finds the smallest RecordId whose StartTime
 * is at or after ResetUsageTime, and subtracts one. It returns that value as LastRecordId,
 * together with the reset time it used.
 */
namespace SelbeLix.Infra.Operations.SqlOperations
{
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.OperationContracts;
    using System.Data.SqlClient;

    /// <summary>
    /// Reads the id of the last usage record that precedes the usage reset time from the WAP usage database.
    /// </summary>
    public class ReadWapUsageIdOp : AbstractOperation
    {
        public ReadWapUsageIdOp(JsonParameters inputParameters) : base(inputParameters)
        {
        }

        public string WapServer { get; set; }

        public string WapServerUserName { get; set; }

        public string WapServerPassword { get; set; }

        public string IsIntegratedSecurity { get; set; }

        public string ResetUsageTime { get; set; }

        public override OperationResult Execute()
        {
            SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = this.WapServer,
                InitialCatalog = "Microsoft.MgmtSvc.Usage",
            };
            bool useIntegratedSecurity = false;
            // A missing or unparsable value leaves the flag false, so SQL login with the given
            // user name and password is used.
            bool.TryParse(IsIntegratedSecurity, out useIntegratedSecurity);
            if (!useIntegratedSecurity)
            {
                sqlConnectionStringBuilder.UserID = WapServerUserName;
                sqlConnectionStringBuilder.Password = WapServerPassword;
            }
            sqlConnectionStringBuilder.IntegratedSecurity = useIntegratedSecurity;
            SqlConnection connection = new SqlConnection(sqlConnectionStringBuilder.ConnectionString);

            connection.Open();
            long dbcount = 0;
            // If records 101 through 150 start at or after the reset time, MIN gives 101 and
            // LastRecordId becomes 100; with no such records MIN is NULL.
            using (SqlCommand cmd = new SqlCommand("SELECT MIN(RecordId)-1 FROM usage.Records where StartTime >= @resetUsageTime", connection))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@resetUsageTime", this.ResetUsageTime);
                    // A NULL result comes back as DBNull and the cast to long throws; the cast
                    // also needs the scalar to be a boxed long, so any other type lands in the
                    // catch too.
                    dbcount = (long)cmd.ExecuteScalar();
                }
                catch
                {
                    connection.Close();
                    // Every exception from the parameter or query step is reported as retryable
                    // with this same no-records message.
                    return OperationResult.GetRetryableError("There are no usage records in WAP");
                }
            }

            connection.Close();
            JsonParameters outputParams = new JsonParameters
            {
                { "LastRecordId", dbcount.ToString() },
                { "ResetUsageTime", this.ResetUsageTime.ToString() },
            };
            return OperationResult.GetSuccessWithResult("Successfully read Usage Id", outputParams);
        }
    }
}
