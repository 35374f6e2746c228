// Stands in for SqlClient under Entity Framework 6 (the EF6 provider for SQL Server): an ADO.NET provider
// factory, connection, command and transaction over Npgsql that keep SQL Server style connection strings
// (Data Source=..;Initial Catalog=..;User ID=..;Password=..) and reach PostgreSQL with them.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using Npgsql;

namespace EntityFramework.PostgreSQL
{
    public sealed class PgProviderFactory : DbProviderFactory
    {
        public static readonly PgProviderFactory Instance = new PgProviderFactory();

        public override DbConnection CreateConnection() => new PgConnection();
        public override DbCommand CreateCommand() => new PgCommand();
        public override DbParameter CreateParameter() => new NpgsqlParameter();
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    }

    /// <summary>EF's default connection factory: a name becomes the database on the base connection string.</summary>
    public sealed class PgConnectionFactory : IDbConnectionFactory
    {
        private readonly string _baseConnectionString;

        public PgConnectionFactory() : this("Server=127.0.0.1") { }
        public PgConnectionFactory(string baseConnectionString) { _baseConnectionString = baseConnectionString; }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var cs = nameOrConnectionString.Contains("=")
                ? nameOrConnectionString
                : new DbConnectionStringBuilder { ConnectionString = _baseConnectionString, ["Database"] = nameOrConnectionString }.ConnectionString;
            return new PgConnection { ConnectionString = cs };
        }
    }

    public static class PgConnectionStrings
    {
        /// <summary>A SQL Server (or Npgsql) style connection string as an Npgsql one; keywords PostgreSQL has no use for are dropped.</summary>
        public static string ToNpgsql(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var b = new NpgsqlConnectionStringBuilder();
            foreach (string key in source.Keys)
            {
                var value = Convert.ToString(source[key]);
                switch (key.Replace(" ", "").ToLowerInvariant())
                {
                    case "datasource": case "server": case "address": case "addr": case "networkaddress": case "host":
                        var host = value.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase) ? value.Substring(4) : value;
                        var comma = host.IndexOf(',');
                        if (comma >= 0) { b.Port = int.Parse(host.Substring(comma + 1).Trim()); host = host.Substring(0, comma); }
                        host = host.Split('\\')[0].Trim();
                        b.Host = host == "." || host == "" || host.StartsWith("(local", StringComparison.OrdinalIgnoreCase) ? "127.0.0.1" : host;
                        break;
                    case "port": b.Port = int.Parse(value); break;
                    case "initialcatalog": case "database": b.Database = value; break;
                    case "userid": case "uid": case "user": case "username": b.Username = value; break;
                    case "password": case "pwd": b.Password = value; break;
                    case "connecttimeout": case "connectiontimeout": case "timeout": b.Timeout = int.Parse(value); break;
                    case "integratedsecurity": case "trusted_connection":
                        b.IntegratedSecurity = value.Equals("sspi", StringComparison.OrdinalIgnoreCase) || bool.Parse(value);
                        break;
                    case "applicationname": b.ApplicationName = value; break;
                    case "pooling": b.Pooling = bool.Parse(value); break;
                }
            }
            return b.ConnectionString;
        }
    }

    public sealed class PgConnection : DbConnection, ICloneable
    {
        private string _connectionString = "";

        public PgConnection() { Inner.StateChange += (s, e) => OnStateChange(e); }

        public NpgsqlConnection Inner { get; } = new NpgsqlConnection();

        /// <summary>Keeps the string as given, so callers that read it back with SqlConnectionStringBuilder still can.</summary>
        public override string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value ?? ""; Inner.ConnectionString = PgConnectionStrings.ToNpgsql(value); }
        }

        /// <summary>MultipleActiveResultSets=True: the caller may run commands while a reader is open (SQL Server's MARS).</summary>
        public bool Mars => System.Text.RegularExpressions.Regex.IsMatch(_connectionString, @"MultipleActiveResultSets\s*=\s*(true|yes)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override int ConnectionTimeout => Inner.ConnectionTimeout;
        protected override DbProviderFactory DbProviderFactory => PgProviderFactory.Instance;

        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void EnlistTransaction(System.Transactions.Transaction transaction) => Inner.EnlistTransaction(transaction);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new PgTransaction(this, Inner.BeginTransaction(isolationLevel));
        protected override DbCommand CreateDbCommand() => new PgCommand { Connection = this };
        public object Clone() => new PgConnection { ConnectionString = _connectionString };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class PgTransaction : DbTransaction
    {
        private readonly PgConnection _connection;

        public PgTransaction(PgConnection connection, NpgsqlTransaction inner) { _connection = connection; Inner = inner; }

        public NpgsqlTransaction Inner { get; }
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class PgCommand : DbCommand, ICloneable
    {
        private readonly NpgsqlCommand _inner;

        public PgCommand() : this(new NpgsqlCommand()) { }
        private PgCommand(NpgsqlCommand inner) { _inner = inner; }

        // SQL that the project passes through EF as it is (ExecuteSqlCommand, SqlQuery) may name tables SQL Server's way.
        public override string CommandText { get => _inner.CommandText; set => _inner.CommandText = PgMigrationSqlGenerator.FromTSqlQuery(value); }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        public new NpgsqlParameterCollection Parameters => _inner.Parameters;

        public override void Cancel() => _inner.Cancel();
        public override void Prepare() => Bind().Prepare();
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        public override int ExecuteNonQuery() => Bind().ExecuteNonQuery();
        public override object ExecuteScalar() => Bind().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var reader = Bind().ExecuteReader(behavior);
            if (!(((PgConnection)DbConnection)?.Mars ?? false)) return reader;
            // PostgreSQL runs one command at a time on a connection: under MARS the results are read at once, so the connection is free again.
            var data = new DataSet();
            using (reader)
                do
                {
                    var table = data.Tables.Add();
                    for (var i = 0; i < reader.FieldCount; i++) table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    var row = new object[reader.FieldCount];
                    while (reader.Read()) { reader.GetValues(row); table.Rows.Add(row); }
                } while (reader.NextResult());
            return data.CreateDataReader();
        }

        public object Clone() => new PgCommand(_inner.Clone()) { DbConnection = DbConnection, DbTransaction = DbTransaction };

        private NpgsqlCommand Bind()
        {
            _inner.Connection = ((PgConnection)DbConnection)?.Inner;
            _inner.Transaction = ((PgTransaction)DbTransaction)?.Inner;
            // EF passes enum-typed query parameters (e.g. enum.ToString() in a query) as the enum itself: send its number.
            foreach (NpgsqlParameter p in _inner.Parameters)
                if (p.Value is Enum e) p.Value = Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()));
            return _inner;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
