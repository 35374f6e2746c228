/*
 * Looks up a named connection string in the application configuration and splits it into server,
 * user, password, database and integrated-security values, which it returns as output parameters.
 * Each output key has the same name as a connection property of SqlOpBase, with ResultPrefix
 * placed in front. If the name is not configured, it returns an error result instead of throwing.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace SelbeLix.Infra.Operations.SqlOperations
{
    public class ReadConfigConnectionStringOp : AbstractOperation
    {
        #region Properties
        /// <summary>
        /// Sql Connection String name. Default is "DefaultConnection"
        /// </summary>
        public string ConnectionStringName { get; set; }

        /// <summary>
        /// Prefix to apply on Output Parameter name.
        /// </summary>
        public string ResultPrefix { get; set; }

        #endregion

        #region Constructor
        public ReadConfigConnectionStringOp(JsonParameters inputParameters) : base(inputParameters) { }
        #endregion

        #region Operation implementation

        public override OperationResult Execute()
        {
            // A null or empty ConnectionStringName falls back to "DefaultConnection".
            var connectionString = ConnectionStringName;
            if (string.IsNullOrEmpty(connectionString))
                connectionString = "DefaultConnection";
            // An unknown name skips to the error result below, whose message starts with the name
            // that was looked up.
            if (ConfigurationManager.ConnectionStrings[connectionString] != null)
            {
                // The builder parses the stored text, and a malformed connection string throws
                // ArgumentException here.
                SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[connectionString].ConnectionString);
                // With ResultPrefix "Src" the keys become "SrcSqlDbServer", "SrcSqlDbName" and so
                // on, and a null prefix gives the plain names. IsIntegratedSecurity is stored as a
                // bool, not as text.
                JsonParameters outputParams = new JsonParameters()
                    {
                        {ResultPrefix + "SqlDbServer", sqlConnStrBuilder.DataSource},
                        {ResultPrefix + "SqlDbUserName", sqlConnStrBuilder.UserID},
                        {ResultPrefix + "SqlDbPassword", sqlConnStrBuilder.Password},
                        {ResultPrefix + "SqlDbName",     sqlConnStrBuilder.InitialCatalog},
                        {ResultPrefix + "IsIntegratedSecurity",     sqlConnStrBuilder.IntegratedSecurity}
                    };
                return OperationResult.GetSuccessWithResult("Successfully read Connection String data", outputParams);

            }

            return OperationResult.GetCompletedWithError(connectionString + " Not Found", null);
        }

        /// <summary>
        /// Only synchronous execution is supported.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }

        #endregion

  
    }

}
