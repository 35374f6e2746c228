// Stands in for the SQL Server migrations SQL generator of EF6 (SqlServerMigrationSqlGenerator): the
// operations the project's migrations hold, as PostgreSQL DDL. EF's "dbo.Plans" is schema dbo, table Plans.
// PostgreSQL keeps index names per schema, so an index is named after its table too ("Plans_IX_Name").
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;
using System.Text.RegularExpressions;

namespace EntityFramework.PostgreSQL
{
    public sealed class PgMigrationSqlGenerator : MigrationSqlGenerator
    {
        /// <summary>
        /// providerManifestToken is ignored here, while SqlServerMigrationSqlGenerator uses it to
        /// load the provider manifest it maps types with.
        /// </summary>
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            return migrationOperations.SelectMany(o => Generate(o).Select(sql => new MigrationStatement
            {
                Sql = sql,
                SuppressTransaction = o is SqlOperation s && s.SuppressTransaction
            })).ToList();
        }

        private IEnumerable<string> Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation t:
                    yield return "CREATE SCHEMA IF NOT EXISTS " + Q(Schema(t.Name));
                    var items = t.Columns.Select(Column).ToList();
                    if (t.PrimaryKey != null) items.Add("CONSTRAINT " + Q(t.PrimaryKey.Name) + " PRIMARY KEY (" + Columns(t.PrimaryKey.Columns) + ")");
                    yield return "CREATE TABLE " + Name(t.Name) + " (" + string.Join(", ", items) + ")";
                    // With the migrations history, SQL Server's clock functions, which the project's own SQL calls ("SELECT GETUTCDATE()").
                    if (Table(t.Name) == "__MigrationHistory")
                        yield return "CREATE OR REPLACE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql AS 'SELECT CAST(now() AT TIME ZONE ''UTC'' AS timestamp)'; " +
                            "CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT LOCALTIMESTAMP'";
                    break;
                case AddColumnOperation a:
                    var c = a.Column;
                    // As on SQL Server, a NOT NULL column added to a table fills existing rows with the type's default.
                    if (c.IsNullable == false && c.DefaultValue == null && string.IsNullOrWhiteSpace(c.DefaultValueSql) && !c.IsIdentity && !c.IsTimestamp)
                        c.DefaultValue = c.ClrDefaultValue;
                    yield return "ALTER TABLE " + Name(a.Table) + " ADD COLUMN " + Column(c);
                    break;
                case DropColumnOperation d:
                    yield return "ALTER TABLE " + Name(d.Table) + " DROP COLUMN " + Q(d.Name);
                    break;
                case AlterColumnOperation a:
                    c = a.Column;
                    var type = StoreType(c);
                    var column = " ALTER COLUMN " + Q(c.Name);
                    var dflt = Default(c);
                    yield return "ALTER TABLE " + Name(a.Table) + column + " TYPE " + type + " USING " + Q(c.Name) + "::" + type + "," +
                        column + (c.IsNullable == false ? " SET NOT NULL," : " DROP NOT NULL,") + column + (dflt == null ? " DROP DEFAULT" : " SET" + dflt);
                    break;
                case AddPrimaryKeyOperation p:
                    yield return "ALTER TABLE " + Name(p.Table) + " ADD CONSTRAINT " + Q(p.Name) + " PRIMARY KEY (" + Columns(p.Columns) + ")";
                    break;
                case DropPrimaryKeyOperation p:
                    yield return "ALTER TABLE " + Name(p.Table) + " DROP CONSTRAINT " + Q(p.Name);
                    break;
                case CreateIndexOperation i:
                    // IsClustered is ignored, while the SQL Server generator writes CLUSTERED or
                    // NONCLUSTERED from it.
                    yield return "CREATE " + (i.IsUnique ? "UNIQUE " : "") + "INDEX " + Q(Index(i.Table, i.Name)) + " ON " + Name(i.Table) + " (" + Columns(i.Columns) + ")";
                    break;
                case DropIndexOperation i:
                    // Like EF's SQL Server generator, index and foreign-key drops act only on what exists (vConnect's migrations rely on it).
                    yield return "DROP INDEX IF EXISTS " + Q(Schema(i.Table)) + "." + Q(Index(i.Table, i.Name));
                    break;
                case RenameIndexOperation i:
                    yield return "ALTER INDEX " + Q(Schema(i.Table)) + "." + Q(Index(i.Table, i.Name)) + " RENAME TO " + Q(Index(i.Table, i.NewName));
                    break;
                case AddForeignKeyOperation f:
                    yield return "ALTER TABLE " + Name(f.DependentTable) + " ADD CONSTRAINT " + Q(f.Name) + " FOREIGN KEY (" + Columns(f.DependentColumns) + ") REFERENCES " +
                        Name(f.PrincipalTable) + (f.PrincipalColumns.Count > 0 ? " (" + Columns(f.PrincipalColumns) + ")" : "") + (f.CascadeDelete ? " ON DELETE CASCADE" : "");
                    break;
                case DropForeignKeyOperation f:
                    yield return "ALTER TABLE " + Name(f.DependentTable) + " DROP CONSTRAINT IF EXISTS " + Q(f.Name);
                    break;
                case RenameColumnOperation r:
                    yield return "ALTER TABLE " + Name(r.Table) + " RENAME COLUMN " + Q(r.Name) + " TO " + Q(r.NewName);
                    break;
                case RenameTableOperation r:
                    var schema = Schema(r.Name);
                    var old = Table(r.Name);
                    yield return "ALTER TABLE " + Name(r.Name) + " RENAME TO " + Q(r.NewName);
                    // The primary key and the indexes carry the table's name: they follow it, as sp_rename does on SQL Server.
                    yield return "DO $$DECLARE r record; BEGIN " +
                        "IF EXISTS (SELECT 1 FROM pg_constraint WHERE conname = " + Lit("PK_" + schema + "." + old) + ") THEN " +
                        "ALTER TABLE " + Q(schema) + "." + Q(r.NewName) + " RENAME CONSTRAINT " + Q("PK_" + schema + "." + old) + " TO " + Q("PK_" + schema + "." + r.NewName) + "; END IF; " +
                        "FOR r IN SELECT indexname FROM pg_indexes WHERE schemaname = " + Lit(schema) + " AND tablename = " + Lit(r.NewName) +
                        " AND left(indexname, " + (old.Length + 1) + ") = " + Lit(old + "_") + " LOOP " +
                        "EXECUTE format('ALTER INDEX %I.%I RENAME TO %I', " + Lit(schema) + ", r.indexname, " + Lit(r.NewName + "_") + " || substr(r.indexname, " + (old.Length + 2) + ")); " +
                        "END LOOP; END$$";
                    break;
                case DropTableOperation d:
                    yield return "DROP TABLE " + Name(d.Name);
                    break;
                case SqlOperation s:
                    // Given SQL is passed through; SQL Server's [bracketed] names become "quoted" ones.
                    yield return FromTSql(s.Sql);
                    break;
                case HistoryOperation h:
                    foreach (var tree in h.CommandTrees) yield return new PgSqlGenerator(true).Generate(tree);
                    break;
                default:
                    // Operations that the SQL Server generator handles, such as MoveTableOperation
                    // and the stored-procedure operations like CreateProcedureOperation, fall
                    // through to here and throw.
                    throw new NotSupportedException("Migration operation " + operation.GetType().Name + " is not supported by the PostgreSQL provider.");
            }
        }

        /// <summary>SQL Server's [bracketed] names as PostgreSQL "quoted" ones, GETDATE() as LOCALTIMESTAMP; string literals are kept as they are.
        /// A T-SQL stored procedure (IF EXISTS (...) DROP PROCEDURE x; CREATE PROCEDURE x @p TYPE, ... AS BEGIN ... END) becomes a
        /// PL/pgSQL one: parameters and mixed-case names quoted (SQL Server's keywords are upper case), one statement a line.</summary>
        public static string FromTSql(string sql) => FromTSql(sql, false);

        /// <summary>A query as given (EF's raw SQL, SqlConnection's T-SQL): where it names things SQL Server's [way], its bare mixed-case
        /// names (s.SubscriptionId, aliases) are quoted too, as SQL Server matches them without regard to case.</summary>
        public static string FromTSqlQuery(string sql) => FromTSql(sql, true);

        private static string FromTSql(string sql, bool query)
        {
            if (sql == null) return null;
            var tsql = false;
            sql = Regex.Replace(sql, @"'(?:[^']|'')*'|\[([^\]\r\n]+)\]", m => m.Groups[1].Success && (tsql = true) ? Q(m.Groups[1].Value) : m.Value);
            if (query && tsql)
                sql = Regex.Replace(sql, @"'(?:[^']|'')*'|""[^""]*""|@\w+|\b[A-Za-z_]\w*\b(?!\s*\()", m =>
                    m.Value.Any(char.IsLower) && m.Value.Any(char.IsUpper) && char.IsLetter(m.Value[0]) && !TSqlKeywords.Contains(m.Value.ToUpperInvariant()) ? Q(m.Value) : m.Value);
            sql = Regex.Replace(sql, @"(?<!FUNCTION\s+)\bGETDATE\s*\(\s*\)", "LOCALTIMESTAMP", RegexOptions.IgnoreCase); // "select GetDate()", also where no migration made getdate()
            var o = RegexOptions.Singleline | RegexOptions.IgnoreCase;
            var drop = Regex.Match(sql, @"^\s*IF\s+EXISTS\s*\(.*\)\s*DROP\s+PROCEDURE\s+(\S+)\s*$", o);
            if (drop.Success) return "DROP PROCEDURE IF EXISTS " + QuoteNames(drop.Groups[1].Value);
            var proc = Regex.Match(sql, @"^\s*CREATE\s+PROCEDURE\s+(\S+)(.*?)\bAS\s+BEGIN\b(.*)\bEND\s*$", o);
            if (!proc.Success) return sql;
            var body = Regex.Replace(proc.Groups[3].Value.Trim(), @"\s*\n\s*(?=(?:UPDATE|DELETE|INSERT|SELECT)\b)", ";\n", RegexOptions.IgnoreCase);
            return "CREATE OR REPLACE PROCEDURE " + QuoteNames(proc.Groups[1].Value.Contains(".") ? proc.Groups[1].Value : "dbo." + proc.Groups[1].Value) + "(" + QuoteNames(Regex.Replace(proc.Groups[2].Value.Trim(), @"\bNVARCHAR\b", "varchar", o)) +
                ") LANGUAGE plpgsql AS $$BEGIN\n" + QuoteNames(body) + ";\nEND$$";
        }

        private static readonly string[] TSqlKeywords = ("SELECT FROM WHERE SET AND OR NOT IN IS NULL LIKE ON AS JOIN INNER LEFT RIGHT OUTER CROSS GROUP ORDER BY HAVING " +
            "UPDATE DELETE INSERT INTO VALUES TOP DISTINCT CASE WHEN THEN ELSE END ASC DESC BETWEEN EXISTS UNION ALL WITH").Split(' ');

        private static string QuoteNames(string tsql) =>
            Regex.Replace(tsql, @"'(?:[^']|'')*'|""[^""]*""|@?\b[A-Za-z_]\w*\b", m =>
                m.Value[0] == '@' ? Q(m.Value.Substring(1)) : char.IsLetter(m.Value[0]) && m.Value.Any(char.IsLower) && m.Value.Any(char.IsUpper) ? Q(m.Value) : m.Value);

        private static string Column(ColumnModel c)
        {
            var sql = Q(c.Name) + " " + StoreType(c);
            if (c.IsIdentity && c.Type != PrimitiveTypeKind.Guid) sql += " GENERATED BY DEFAULT AS IDENTITY";
            sql += Default(c);
            return c.IsNullable == false ? sql + " NOT NULL" : sql;
        }

        private static string Default(ColumnModel c)
        {
            if (IsRowVersion(c)) return " DEFAULT " + PgSqlGenerator.NewRowVersion;
            // A Guid identity column gets a random UUID default here, while the SQL Server
            // generator gives it newsequentialid().
            if (c.IsIdentity && c.Type == PrimitiveTypeKind.Guid) return " DEFAULT gen_random_uuid()";
            if (c.DefaultValue != null) return " DEFAULT " + PgSqlGenerator.Literal(c.DefaultValue);
            if (!string.IsNullOrWhiteSpace(c.DefaultValueSql)) return " DEFAULT " + c.DefaultValueSql;
            return null;
        }

        private static bool IsRowVersion(ColumnModel c) => c.IsTimestamp || string.Equals(c.StoreType, "rowversion", StringComparison.OrdinalIgnoreCase);

        private static string StoreType(ColumnModel c)
        {
            if (IsRowVersion(c)) return "bytea";
            switch (c.Type)
            {
                case PrimitiveTypeKind.String: return c.MaxLength.HasValue ? "varchar(" + c.MaxLength + ")" : "text";
                case PrimitiveTypeKind.Decimal: return "numeric(" + (c.Precision ?? 18) + ", " + (c.Scale ?? 2) + ")";
                default: return PgSqlGenerator.StoreTypeName(c.Type);
            }
        }

        private static string Schema(string name) => name.Contains(".") ? name.Substring(0, name.IndexOf('.')) : "dbo";
        private static string Table(string name) => name.Contains(".") ? name.Substring(name.IndexOf('.') + 1) : name;
        private static string Name(string name) => Q(Schema(name)) + "." + Q(Table(name));
        private static string Index(string table, string name) => Table(table) + "_" + name;
        private static string Columns(IEnumerable<string> names) => string.Join(", ", names.Select(Q));
        private static string Q(string name) => PgSqlGenerator.Quote(name);
        private static string Lit(string value) => PgSqlGenerator.Literal(value);
    }
}
