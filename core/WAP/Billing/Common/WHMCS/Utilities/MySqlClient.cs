/*
 * Wraps one MySQL connection that opens on the first command and, if requested, begins a
 * transaction at that moment. Callers run queries through ExecuteReaderAsync or
 * ExecuteNonQueryAsync, call Commit to mark success and then dispose. Disposal commits the
 * transaction if Commit was called and otherwise rolls it back, then closes the connection.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace SelbeLix.WAP.Billing.Common.WHMCS.Utilities
{
    public sealed class MySqlClient : IDisposable
    {
        private readonly MySqlConnection connection;
        private MySqlTransaction transaction;

        private bool useTransaction;
        /// <summary>
        /// Set only by Commit and read in Dispose to choose commit over rollback.
        /// </summary>
        private bool commit;

        public MySqlClient(string connectionString, bool useTransaction = false)
        {
            connection = new MySqlConnection(connectionString);

            this.useTransaction = useTransaction;
            this.commit = false;
        }

        /// <summary>
        /// The handler must read everything it needs before returning, because the reader and
        /// command are disposed right after it returns.
        /// </summary>
        public async Task<T> ExecuteReaderAsync<T>(Func<DbDataReader, T> handler, string query, params MySqlParameter[] parameters)
        {
            using (var command = await PrepareCommandAsync(query, parameters))
            using (var reader = await command.ExecuteReaderAsync())
                return handler(reader);
        }

        public async Task<int> ExecuteNonQueryAsync(string query, params MySqlParameter[] parameters)
        {
            using (var command = await PrepareCommandAsync(query, parameters))
                return await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Only records the intent, and the transaction is committed when the client is disposed.
        /// </summary>
        public void Commit()
        {
            commit = true;
        }

        private async Task<MySqlCommand> PrepareCommandAsync(string query, params MySqlParameter[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandType = System.Data.CommandType.Text;
            command.CommandText = query;

            if (parameters.Length > 0)
                command.Parameters.AddRange(parameters);

            // The connection opens once per client and the transaction begins only at that first
            // open, so later commands reuse both.
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync();

                if (useTransaction)
                    transaction = connection.BeginTransaction();
            }

            return command;
        }

        public void Dispose()
        {
            // With no transaction, because useTransaction was false or no command ran, disposal
            // just closes the connection.
            if (transaction != null)
            {
                if (commit)
                    transaction.Commit();
                else
                    transaction.Rollback();

                transaction.Dispose();
                transaction = null;
            }

            connection.Dispose();
        }
    }
}
