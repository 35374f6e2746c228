// Stands in for the EF6 provider for SQL Server (System.Data.Entity.SqlServer.SqlProviderServices and its
// manifest): provider services that turn EF command trees into PostgreSQL commands over Npgsql, the store
// types of the project's entities, database create/exists/delete, and the migrations SQL generator.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

using System.Data.Entity.Migrations.Sql;
using System.Linq;
using System.Xml;
using Npgsql;
using NpgsqlTypes;

namespace EntityFramework.PostgreSQL
{
    /// <summary>
    /// Named by the programs' config (&lt;entityFramework codeConfigurationType="..."&gt;): puts this provider under the
    /// invariant name SqlClient has, which the project's connection strings and DbConnectionInfo name. Mono's
    /// DbProviderFactories keeps its own SqlClient row whatever the config says, so EF is told directly.
    /// </summary>
    public sealed class PgDbConfiguration : DbConfiguration
    {
        public const string InvariantName = "System.Data.SqlClient";

        public PgDbConfiguration()
        {
            SetProviderFactory(InvariantName, PgProviderFactory.Instance);
            SetProviderServices(InvariantName, PgProviderServices.Instance);
            SetDefaultConnectionFactory(new PgConnectionFactory());
            SetMigrationSqlGenerator(InvariantName, () => new PgMigrationSqlGenerator());
            SetTableExistenceChecker(InvariantName, new PgTableExistenceChecker());
        }
    }

    public sealed class PgProviderServices : DbProviderServices
    {
        public static readonly PgProviderServices Instance = new PgProviderServices();

        private PgProviderServices() { }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new PgSqlGenerator(false);
            var command = new PgCommand { CommandText = generator.Generate(commandTree) };
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(PgSqlGenerator.CreateParameter(parameter.Key, parameter.Value, null));
            command.Parameters.AddRange(generator.Parameters.ToArray());
            return CreateCommandDefinition(command);
        }

        /// <summary>
        /// The token is always the same, where SqlProviderServices reads the server version to
        /// choose between its SQL Server manifests; GetDbProviderManifest ignores it anyway.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "PostgreSQL";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new PgProviderManifest();

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => OnServer(connection, commandTimeout, name => "CREATE DATABASE " + PgSqlGenerator.Quote(name), null);

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
            => OnServer(connection, commandTimeout, name => "SELECT 1 FROM pg_database WHERE datname = @name", c => c.ExecuteScalar() != null);

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearAllPools();
            OnServer(connection, commandTimeout, name => "DROP DATABASE " + PgSqlGenerator.Quote(name) + " WITH (FORCE)", null);
        }

        /// <summary>Runs a command on the server's maintenance database, with the connection's database as @name.</summary>
        private static bool OnServer(DbConnection connection, int? commandTimeout, Func<string, string> sql, Func<NpgsqlCommand, bool> run)
        {
            var builder = new NpgsqlConnectionStringBuilder(PgConnectionStrings.ToNpgsql(connection.ConnectionString));
            var database = builder.Database;
            builder.Database = "postgres";
            builder.Pooling = false;
            using (var server = new NpgsqlConnection(builder.ConnectionString))
            using (var command = new NpgsqlCommand(sql(database), server))
            {
                server.Open();
                command.CommandTimeout = commandTimeout ?? 30;
                command.Parameters.AddWithValue("name", database);
                if (run != null) return run(command);
                command.ExecuteNonQuery();
                return true;
            }
        }
    }

    public sealed class PgProviderManifest : DbXmlEnabledProviderManifest
    {
        public PgProviderManifest() : base(XmlReader.Create(typeof(PgProviderManifest).Assembly.GetManifestResourceStream("PgProviderManifest.xml"))) { }

        /// <summary>
        /// SqlProviderManifest answers these requests with its store schema definition and mapping
        /// for reverse engineering; here every request throws.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
            => throw new NotSupportedException("The PostgreSQL provider does not reverse-engineer a database (" + informationType + ").");

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name;
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (name)
            {
                case "varchar":
                    return storeType.Facets.TryGetValue("MaxLength", false, out var max) && max.Value is int length
                        ? TypeUsage.CreateStringTypeUsage(edm, true, false, length)
                        : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "text": return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "bytea": return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "rowversion": return TypeUsage.CreateBinaryTypeUsage(edm, true, 8);
                case "numeric":
                    return storeType.Facets.TryGetValue("Precision", false, out var p) && p.Value is byte precision
                        && storeType.Facets.TryGetValue("Scale", false, out var s) && s.Value is byte scale
                        ? TypeUsage.CreateDecimalTypeUsage(edm, precision, scale)
                        : TypeUsage.CreateDecimalTypeUsage(edm);
                case "timestamp": return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                case "timestamptz": return TypeUsage.CreateDateTimeOffsetTypeUsage(edm, null);
                case "interval": return TypeUsage.CreateTimeTypeUsage(edm, null);
                default: return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var store = StoreTypeNameToStorePrimitiveType;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    // Unicode and fixed-length facets are ignored, so every string becomes
                    // varchar(n) or text, where SQL Server's manifest picks among nvarchar,
                    // varchar, nchar and char.
                    return edmType.Facets.TryGetValue("MaxLength", false, out var max) && !max.IsUnbounded && max.Value is int length
                        ? TypeUsage.CreateStringTypeUsage(store["varchar"], true, false, length)
                        : TypeUsage.CreateStringTypeUsage(store["text"], true, false);
                // Length facets are ignored too: binary is always bytea, where SQL Server uses
                // varbinary(n), binary(n) or varbinary(max).
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(store["bytea"], false);
                case PrimitiveTypeKind.Decimal:
                    var precision = edmType.Facets.TryGetValue("Precision", false, out var p) && p.Value is byte pv ? pv : (byte)18;
                    var scale = edmType.Facets.TryGetValue("Scale", false, out var s) && s.Value is byte sv ? sv : (byte)2;
                    return TypeUsage.CreateDecimalTypeUsage(store["numeric"], precision, scale);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(store["timestamp"], null);
                case PrimitiveTypeKind.DateTimeOffset: return TypeUsage.CreateDateTimeOffsetTypeUsage(store["timestamptz"], null);
                // SQL Server's time holds only a time of day under 24 hours, so it rejects a
                // longer TimeSpan; interval holds any span, so such a value is stored here.
                case PrimitiveTypeKind.Time: return TypeUsage.CreateTimeTypeUsage(store["interval"], null);
                default: return TypeUsage.CreateDefaultTypeUsage(store[PgSqlGenerator.StoreTypeName(kind)]);
            }
        }
    }

    /// <summary>Whether any of the model's tables is already in the database (CreateDatabaseIfNotExists on an empty database).</summary>
    public sealed class PgTableExistenceChecker : TableExistenceChecker
    {
        public override bool AnyModelTableExistsInDatabase(ObjectContext context, DbConnection connection, IEnumerable<EntitySet> modelTables, string edmMetadataContextTableName)
        {
            var names = modelTables.Select(t => (t.Schema ?? "dbo") + "." + GetTableName(t)).ToArray();
            var wasClosed = connection.State == System.Data.ConnectionState.Closed;
            if (wasClosed) connection.Open();
            try
            {
                using (var command = (PgCommand)connection.CreateCommand())
                {
                    command.CommandText = "SELECT count(*) FROM information_schema.tables WHERE table_schema || '.' || table_name = ANY(@names)";
                    command.Parameters.Add(new NpgsqlParameter("names", NpgsqlDbType.Array | NpgsqlDbType.Text) { Value = names });
                    return Convert.ToInt64(command.ExecuteScalar()) > 0;
                }
            }
            finally
            {
                if (wasClosed) connection.Close();
            }
        }
    }
}
