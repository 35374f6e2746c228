/*
 * Runs one SQL query, given inline or as a path to a .sql file, and writes its result set as
 * comma-separated text to a file whose name it returns. The steps run in order: check the
 * arguments, resolve the file, substitute parameters, build the connection string, read the header
 * and then the rows into a buffer, and finally write the file. The whole result is held in memory
 * before anything is written.
 */
using SelbeLix.Infra.Operations.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace SelbeLix.Infra.Operations.SqlOperations
{

    public class SqlQueryOp : SqlOpBase
    {

        #region Properties

        public string SqlQuery { get; set; }
        public string OutputCsvFileName { get; set; }

        #endregion

        #region Constructor
        public SqlQueryOp(JsonParameters inputParameters) : base(inputParameters) { }
        #endregion

        #region Operation implementation

        public override OperationResult Execute()
        {
            // Only server and database are required, because the credentials may be empty when
            // integrated security is used.
            if (string.IsNullOrEmpty(SqlDbServer) || string.IsNullOrEmpty(SqlDbName)) return OperationResult.GetCompletedWithError("Invalid arguments. One or more arguments are empty");

            string query = SqlQuery;
            // SqlQuery must not be null here. Only text ending in ".sql" is treated as a path. A
            // missing "reports/a.sql" is retried as "DRSFiles/a.sql", and the SqlQuery property is
            // overwritten with that path. If neither file exists, the path text itself becomes the
            // query.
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

            var processedQuery = GetProcessedQuery(query);

            //Connection
            SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder() { DataSource = SqlDbServer, InitialCatalog = SqlDbName };
            bool integratedSecurity = false;
            // Any text other than "true" or "false" in any letter case leaves the value false, so
            // a SQL login is used.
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
            SqlDataReader dataReader = command.ExecuteReader();

            StringBuilder sb = new StringBuilder();
            string lineData = null;

            //Get Header
            DataTable schemaTable = dataReader.GetSchemaTable();
            // Each column name is followed by a comma, so every line, the header included, ends
            // with a trailing comma. A query with columns A and B gives "A,B,".
            for (int i = 0; i < schemaTable.Rows.Count; i++)
                lineData += schemaTable.Rows[i].Field<string>("ColumnName") + ",";
            lineData += Environment.NewLine;
            sb.Append(lineData);

            //Get Data Rows
            if (dataReader.HasRows)
            {
                while (dataReader.Read())
                {
                    int fieldCount = dataReader.FieldCount;
                    var rowData = "";
                    for (int i = 0; i < fieldCount; i++)
                    {
                        object fieldValue = dataReader.GetValue(i);
                        // Database NULLs arrive as DBNull.Value, whose text is empty, so they show
                        // up as empty fields between commas.
                        rowData += (fieldValue != null ? fieldValue.ToString() : "(null)") + ",";
                    }
                    sb.Append(rowData + Environment.NewLine);
                }
            }

            sqlConn.Close();

            // Path.GetRandomFileName gives an eight-character name with a three-character
            // extension, so the file is created in the working directory with ".csv" added on.
            if (string.IsNullOrEmpty(OutputCsvFileName))
                OutputCsvFileName = Path.GetRandomFileName() + ".csv";

            // An existing file with this name is overwritten.
            File.WriteAllText(OutputCsvFileName, sb.ToString());

            Console.WriteLine("Output File: {0}", OutputCsvFileName);
            return OperationResult.GetSuccess(OutputCsvFileName);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException();
        }


        #endregion
    }

}
