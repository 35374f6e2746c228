// Stands in for the SQL generator of the EF6 provider for SQL Server: turns EF command trees (queries,
// inserts, updates, deletes) into PostgreSQL SQL. Every relational node becomes one SELECT; a node that only
// adds a later clause (WHERE, ORDER BY, OFFSET, LIMIT, the select list) to its input joins the input's SELECT,
// any other input becomes a subquery. Row types nest by paths ("Join1.Extent1.Id") mapped to unique column names.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace EntityFramework.PostgreSQL
{
    internal sealed class PgSqlGenerator
    {
        /// <summary>A new row version value: the stand-in for SQL Server's rowversion, set on every insert and update.</summary>
        internal const string NewRowVersion = "substring(decode(md5(random()::text || clock_timestamp()::text), 'hex') from 1 for 8)";

        private readonly bool _inline; // migrations: constants as literals even in inserts/deletes
        private bool _constantsAsParameters;
        private readonly Dictionary<string, Scope> _scopes = new Dictionary<string, Scope>();
        private int _aliases;

        public PgSqlGenerator(bool inline) { _inline = inline; }

        public List<NpgsqlParameter> Parameters { get; } = new List<NpgsqlParameter>();

        private sealed class Scope
        {
            public string Alias; // null: the target table of an insert/update/delete
            public readonly List<KeyValuePair<string, string>> Columns = new List<KeyValuePair<string, string>>(); // path -> column

            public string Column(string path)
            {
                foreach (var c in Columns) if (c.Key == path) return c.Value;
                throw new NotSupportedException("No column for '" + path + "'.");
            }

            public string Ref(string path) => Alias == null ? Quote(Column(path)) : Quote(Alias) + "." + Quote(Column(path));
        }

        /// <summary>One SELECT under construction.</summary>
        private sealed class Select
        {
            public string From, Raw, GroupBy, OrderBy, Offset, Limit;
            public readonly List<string> Where = new List<string>();
            public Scope Input;      // Identity: the select list is the input's columns
            public List<Tuple<string, string, string>> Columns; // path, sql, name
            public int Stage;        // 0 from, 1 where, (2 group by, distinct), 3 order by, 4 offset, 5 limit, 6 select list/group by/join, 7 closed
            public bool Distinct;
            public bool Identity => Columns == null;

            public void Add(string path, string sql)
            {
                // An unnamed value (a one-row input's scalar, also under a join: "var.") is named C.
                var last = path.Substring(path.LastIndexOf('.') + 1);
                var name = last.Length == 0 ? "C" : last;
                for (var i = 1; Columns.Any(c => c.Item3 == name); i++) name = (last.Length == 0 ? "C" : last) + i;
                Columns.Add(Tuple.Create(path, sql, name));
            }

            public IEnumerable<KeyValuePair<string, string>> Output =>
                Identity ? Input.Columns : Columns.Select(c => new KeyValuePair<string, string>(c.Item1, c.Item3));

            public override string ToString()
            {
                if (Raw != null) return Raw;
                var list = Identity
                    ? Input.Columns.Select(c => Input.Ref(c.Key) + " AS " + Quote(c.Value))
                    : Columns.Select(c => c.Item2 + " AS " + Quote(c.Item3));
                var sql = "SELECT " + (Distinct ? "DISTINCT " : "") + string.Join(", ", list) + (From == null ? "" : " FROM " + From);
                if (Where.Count > 0) sql += " WHERE " + string.Join(" AND ", Where.Select(w => "(" + w + ")"));
                if (GroupBy != null) sql += " GROUP BY " + GroupBy;
                if (OrderBy != null) sql += " ORDER BY " + OrderBy;
                if (Offset != null) sql += " OFFSET " + Offset;
                if (Limit != null) sql += " LIMIT " + Limit;
                return sql;
            }
        }

        public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public static string Table(EntitySetBase set)
        {
            var table = set.MetadataProperties.Contains("Table") ? set.MetadataProperties["Table"].Value as string : null;
            var schema = set.MetadataProperties.Contains("Schema") ? set.MetadataProperties["Schema"].Value as string : null;
            return Quote(schema ?? "dbo") + "." + Quote(table ?? set.Name);
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Relation(query.Query).ToString();
                case DbInsertCommandTree insert:
                    _constantsAsParameters = !_inline;
                    var target = Target(insert.Target);
                    var sql = "INSERT INTO " + target + (insert.SetClauses.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(c => Expression(c.Property))) + ") VALUES (" +
                        string.Join(", ", insert.SetClauses.Cast<DbSetClause>().Select(c => Expression(c.Value))) + ")");
                    return sql + Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    _constantsAsParameters = !_inline;
                    target = Target(update.Target);
                    var sets = update.SetClauses.Cast<DbSetClause>().Select(c => Expression(c.Property) + " = " + Expression(c.Value)).ToList();
                    var set = ((DbScanExpression)update.Target.Expression).Target;
                    sets.AddRange(set.ElementType.Members.OfType<EdmProperty>().Where(p => p.TypeUsage.EdmType.Name == "rowversion").Select(p => Quote(p.Name) + " = " + NewRowVersion));
                    if (sets.Count == 0) sets.Add(Quote(set.ElementType.KeyMembers[0].Name) + " = " + Quote(set.ElementType.KeyMembers[0].Name));
                    return "UPDATE " + target + " SET " + string.Join(", ", sets) + " WHERE " + Expression(update.Predicate) + Returning(update.Returning);
                case DbDeleteCommandTree delete:
                    _constantsAsParameters = !_inline;
                    target = Target(delete.Target);
                    return "DELETE FROM " + target + " WHERE " + Expression(delete.Predicate);
                default:
                    throw new NotSupportedException(tree.GetType().Name);
            }
        }

        private string Target(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            var scope = new Scope();
            foreach (var p in set.ElementType.Members.OfType<EdmProperty>()) scope.Columns.Add(new KeyValuePair<string, string>(p.Name, p.Name));
            _scopes[target.VariableName] = scope;
            return Table(set);
        }

        private string Returning(DbExpression returning)
        {
            if (!(returning is DbNewInstanceExpression row)) return "";
            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return " RETURNING " + string.Join(", ", row.Arguments.Select((a, i) => Expression(a) + " AS " + Quote(properties[i].Name)));
        }

        // ---- relational nodes ----

        private Select Relation(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    var alias = NewAlias();
                    var scope = new Scope { Alias = alias };
                    foreach (var p in scan.Target.ElementType.Members.OfType<EdmProperty>()) scope.Columns.Add(new KeyValuePair<string, string>(p.Name, p.Name));
                    return new Select { From = Table(scan.Target) + " AS " + Quote(alias), Input = scope };
                case DbFilterExpression filter:
                    var q = Open(filter.Input.Expression, 1, filter.Input.VariableName);
                    q.Where.Add(Expression(filter.Predicate));
                    q.Stage = 1;
                    return q;
                case DbSortExpression sort:
                    q = Open(sort.Input.Expression, 3, sort.Input.VariableName);
                    q.OrderBy = OrderBy(sort.SortOrder);
                    q.Stage = 3;
                    return q;
                case DbSkipExpression skip:
                    q = Open(skip.Input.Expression, 3, skip.Input.VariableName);
                    q.OrderBy = OrderBy(skip.SortOrder);
                    q.Offset = Expression(skip.Count);
                    q.Stage = 4;
                    return q;
                case DbLimitExpression limit:
                    q = Open(limit.Argument, 5);
                    q.Limit = Expression(limit.Limit);
                    q.Stage = 5;
                    return q;
                case DbDistinctExpression distinct:
                    q = Open(distinct.Argument, 2);
                    q.Distinct = true;
                    q.Stage = 7;
                    return q;
                case DbProjectExpression project:
                    q = Open(project.Input.Expression, 6, project.Input.VariableName);
                    q.Columns = new List<Tuple<string, string, string>>();
                    Columns(project.Projection, "", q);
                    q.Stage = 6;
                    return q;
                case DbGroupByExpression group:
                    q = Open(group.Input.Expression, 2, group.Input.VariableName, group.Input.GroupVariableName);
                    q.Columns = new List<Tuple<string, string, string>>();
                    var row = (RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType;
                    var keys = group.Keys.Select(Expression).ToList();
                    for (var i = 0; i < keys.Count; i++) q.Add(row.Properties[i].Name, keys[i]);
                    for (var i = 0; i < group.Aggregates.Count; i++) q.Add(row.Properties[keys.Count + i].Name, Aggregate(group.Aggregates[i]));
                    var grouped = keys.Where((k, i) => !(group.Keys[i] is DbConstantExpression)).ToList();
                    if (grouped.Count > 0) q.GroupBy = string.Join(", ", grouped);
                    // Constant keys only (GroupBy(x => 0)): one group, or none without rows, as SQL Server groups them
                    // (PostgreSQL reads a bare number there as a column position).
                    else if (keys.Count > 0) q.GroupBy = "CAST(0 AS integer)";
                    q.Stage = 6;
                    return q;
                case DbJoinExpression join:
                    return Join(new[] { join.Left, join.Right }, join.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " :
                        join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ", join.JoinCondition);
                case DbCrossJoinExpression cross:
                    return Join(cross.Inputs, " CROSS JOIN ", null);
                case DbApplyExpression apply:
                    // LEFT JOIN LATERAL needs an ON clause, hence the constant true; SQL Server's
                    // generator writes CROSS APPLY and OUTER APPLY instead.
                    return Join(new[] { apply.Input, apply.Apply }, apply.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN LATERAL " : " LEFT JOIN LATERAL ",
                        apply.ExpressionKind == DbExpressionKind.CrossApply ? null : System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder.DbExpressionBuilder.True);
                case DbNewInstanceExpression single when single.Arguments.Count == 1: // a one-row collection, e.g. under scalar aggregates
                    q = new Select { Columns = new List<Tuple<string, string, string>>(), Stage = 6 };
                    Columns(single.Arguments[0], "", q);
                    return q;
                case DbUnionAllExpression _:
                case DbIntersectExpression _:
                case DbExceptExpression _:
                    var b = (DbBinaryExpression)e;
                    var left = Relation(b.Left);
                    var right = Relation(b.Right);
                    var op = e is DbUnionAllExpression ? " UNION ALL " : e is DbIntersectExpression ? " INTERSECT " : " EXCEPT ";
                    var union = new Select { Raw = "(" + left + ")" + op + "(" + right + ")", Columns = new List<Tuple<string, string, string>>(), Stage = 7 };
                    foreach (var c in left.Output) union.Columns.Add(Tuple.Create(c.Key, "", c.Value));
                    return union;
                default:
                    // Every node kind not matched above throws here, while the command is being
                    // created, so the query fails before it reaches the server.
                    throw new NotSupportedException("Query node " + e.ExpressionKind + " is not supported by the PostgreSQL provider.");
            }
        }

        /// <summary>The input as the FROM of a SELECT that will add a clause of the given stage: its own SELECT when that still fits, else a subquery.</summary>
        private Select Open(DbExpression input, int stage, params string[] variables)
        {
            var inner = Relation(input);
            var q = inner.Raw == null && inner.Identity && !inner.Distinct && (inner.Stage < stage || inner.Stage == 1 && stage == 1) ? inner : Wrap(inner);
            foreach (var v in variables) _scopes[v] = q.Input;
            return q;
        }

        private Select Wrap(Select inner)
        {
            var from = From(inner);
            return new Select { From = from.Key, Input = from.Value };
        }

        private KeyValuePair<string, Scope> From(Select q)
        {
            if (q.Raw == null && q.Identity && q.Stage == 0) return new KeyValuePair<string, Scope>(q.From, q.Input);
            var scope = new Scope { Alias = NewAlias() };
            scope.Columns.AddRange(q.Output);
            return new KeyValuePair<string, Scope>("(" + q + ") AS " + Quote(scope.Alias), scope);
        }

        private Select Join(IList<DbExpressionBinding> inputs, string keyword, DbExpression condition)
        {
            var q = new Select { Columns = new List<Tuple<string, string, string>>(), Stage = 6 };
            var froms = new List<string>();
            foreach (var input in inputs)
            {
                var from = From(Relation(input.Expression));
                _scopes[input.VariableName] = from.Value;
                froms.Add(from.Key);
                foreach (var c in from.Value.Columns) q.Add(input.VariableName + "." + c.Key, from.Value.Ref(c.Key));
            }
            q.From = string.Join(keyword, froms) + (condition == null ? "" : " ON " + Expression(condition));
            return q;
        }

        private void Columns(DbExpression e, string prefix, Select q)
        {
            if (e is DbNewInstanceExpression row && row.ResultType.EdmType is RowType type)
            {
                for (var i = 0; i < row.Arguments.Count; i++) Columns(row.Arguments[i], Path(prefix, type.Properties[i].Name), q);
                return;
            }
            if (e.ResultType.EdmType is StructuralType)
            {
                var path = PropertyPath(e, out var scope);
                foreach (var c in scope.Columns.Where(c => path.Length == 0 || c.Key.StartsWith(path + ".")).ToList())
                    q.Add(Path(prefix, path.Length == 0 ? c.Key : c.Key.Substring(path.Length + 1)), scope.Ref(c.Key));
                return;
            }
            q.Add(prefix, Expression(e));
        }

        private static string Path(string prefix, string name) => prefix.Length == 0 ? name : prefix + "." + name;

        private string OrderBy(IList<DbSortClause> keys) =>
            string.Join(", ", keys.Select(k => Expression(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));

        private string NewAlias() => "t" + ++_aliases;

        private string Aggregate(DbAggregate aggregate)
        {
            var function = ((DbFunctionAggregate)aggregate).Function.Name;
            var distinct = ((DbFunctionAggregate)aggregate).Distinct;
            var argument = (distinct ? "DISTINCT " : "") + Expression(aggregate.Arguments[0]);
            var name = function == "BigCount" ? "COUNT" : function == "StDev" ? "stddev_samp" : function.ToUpperInvariant();
            return "CAST(" + name + "(" + argument + ") AS " + TypeName(aggregate.ResultType) + ")";
        }

        // ---- scalar expressions ----

        private string Expression(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression c: return _constantsAsParameters ? Parameter(c.Value, c.ResultType) : Literal(c.Value);
                case DbNullExpression n:
                    return _constantsAsParameters ? Parameter(null, n.ResultType) : n.ResultType.EdmType is PrimitiveType ? "CAST(NULL AS " + TypeName(n.ResultType) + ")" : "NULL";
                case DbParameterReferenceExpression p: return "@" + p.ParameterName;
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                    var path = PropertyPath(e, out var scope);
                    return scope.Ref(path);
                case DbComparisonExpression cmp:
                    var op = cmp.ExpressionKind == DbExpressionKind.Equals ? " = " : cmp.ExpressionKind == DbExpressionKind.NotEquals ? " <> " :
                        cmp.ExpressionKind == DbExpressionKind.LessThan ? " < " : cmp.ExpressionKind == DbExpressionKind.LessThanOrEquals ? " <= " :
                        cmp.ExpressionKind == DbExpressionKind.GreaterThan ? " > " : " >= ";
                    return "(" + Expression(cmp.Left) + op + Expression(cmp.Right) + ")";
                case DbAndExpression and: return "(" + Expression(and.Left) + " AND " + Expression(and.Right) + ")";
                case DbOrExpression or: return "(" + Expression(or.Left) + " OR " + Expression(or.Right) + ")";
                case DbNotExpression not: return "(NOT " + Expression(not.Argument) + ")";
                case DbIsNullExpression isNull: return "(" + Expression(isNull.Argument) + " IS NULL)";
                case DbArithmeticExpression a:
                    if (a.ExpressionKind == DbExpressionKind.UnaryMinus) return "(-" + Expression(a.Arguments[0]) + ")";
                    var ar = a.ExpressionKind == DbExpressionKind.Plus ? " + " : a.ExpressionKind == DbExpressionKind.Minus ? " - " :
                        a.ExpressionKind == DbExpressionKind.Multiply ? " * " : a.ExpressionKind == DbExpressionKind.Divide ? " / " : " % ";
                    return "(" + Expression(a.Arguments[0]) + ar + Expression(a.Arguments[1]) + ")";
                case DbCaseExpression cs:
                    return "CASE" + string.Concat(cs.When.Select((w, i) => " WHEN " + Expression(w) + " THEN " + Expression(cs.Then[i]))) +
                        " ELSE " + Expression(cs.Else) + " END";
                case DbCastExpression cast: return "CAST(" + Expression(cast.Argument) + " AS " + TypeName(cast.ResultType) + ")";
                case DbLikeExpression like:
                    return "(" + Expression(like.Argument) + " LIKE " + Expression(like.Pattern) +
                        (like.Escape is DbNullExpression ? "" : " ESCAPE " + Expression(like.Escape)) + ")";
                case DbInExpression inList: return "(" + Expression(inList.Item) + " IN (" + string.Join(", ", inList.List.Select(Expression)) + "))";
                case DbIsEmptyExpression empty: return "(NOT EXISTS (" + Relation(empty.Argument) + "))";
                case DbElementExpression element: return "(" + Relation(element.Argument) + ")";
                case DbFunctionExpression f: return Function(f.Function.Name, f.Arguments.Select(Expression).ToArray(), f.ResultType);
                default:
                    throw new NotSupportedException("Expression " + e.ExpressionKind + " is not supported by the PostgreSQL provider.");
            }
        }

        /// <summary>The path of a property chain ("Join1.Extent1.Id" less the variable) and the scope of its variable.</summary>
        private string PropertyPath(DbExpression e, out Scope scope)
        {
            var names = new List<string>();
            while (e is DbPropertyExpression p)
            {
                names.Insert(0, p.Property.Name);
                e = p.Instance;
            }
            if (!(e is DbVariableReferenceExpression v)) throw new NotSupportedException("Property of " + e.ExpressionKind + " is not supported by the PostgreSQL provider.");
            scope = _scopes[v.VariableName];
            return string.Join(".", names);
        }

        private static string Function(string name, string[] a, TypeUsage result)
        {
            switch (name)
            {
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                // strpos, like every text comparison here, follows the database collation, which
                // in PostgreSQL is normally case-sensitive, whereas SQL Server's default
                // collations ignore case: Contains("ab") misses "AB" here.
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(left(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "EndsWith": return "(right(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                // char_length counts trailing spaces, where SQL Server's LEN ignores them, so "ab
                // " gives 4 here and 2 there.
                case "Length": return "char_length(" + a[0] + ")";
                case "Substring": return "substr(" + string.Join(", ", a) + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                case "LTrim": case "RTrim": case "Replace": case "Left": case "Right": case "Reverse": case "Abs": case "Floor": case "Power":
                    return name.ToLowerInvariant() + "(" + string.Join(", ", a) + ")";
                case "Ceiling": return "ceil(" + a[0] + ")";
                case "Round": return a.Length == 1 ? "round(" + a[0] + ")" : "CAST(round(CAST(" + a[0] + " AS numeric), " + a[1] + ") AS " + TypeName(result) + ")";
                case "Year": case "Month": case "Day": case "Hour": case "Minute":
                    return "CAST(date_part('" + name.ToLowerInvariant() + "', " + a[0] + ") AS int4)";
                case "Second": return "CAST(floor(date_part('second', " + a[0] + ")) AS int4)";
                case "DayOfYear": return "CAST(date_part('doy', " + a[0] + ") AS int4)";
                case "TruncateTime": return "date_trunc('day', " + a[0] + ")";
                // LOCALTIMESTAMP and now() stay fixed from the start of the transaction, so
                // repeated reads in one transaction give the same value, unlike SQL Server's
                // SysDateTime.
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "now()";
                case "AddYears": case "AddMonths": case "AddDays": case "AddHours": case "AddMinutes": case "AddSeconds": case "AddMilliseconds":
                    var unit = name.Substring(3, name.Length - 4).ToLowerInvariant();
                    return "(" + a[0] + " + " + a[1] + " * INTERVAL '1 " + (unit == "milliseconds" ? "millisecond" : unit) + "')";
                case "CreateDateTime": return "make_timestamp(" + string.Join(", ", a) + ")";
                case "NewGuid": return "gen_random_uuid()";
                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "(" + a[0] + " # " + a[1] + ")";
                case "BitwiseNot": return "(~" + a[0] + ")";
                // Canonical functions missing from this list, such as DiffDays and the rest of the
                // Diff family that SQL Server's generator turns into DATEDIFF, throw here.
                default: throw new NotSupportedException("Function " + name + " is not supported by the PostgreSQL provider.");
            }
        }

        // ---- types, literals, parameters ----

        internal static string StoreTypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                // PostgreSQL has no one-byte integer, so Byte and SByte use the two-byte int2,
                // where SQL Server stores Byte as tinyint.
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                default: throw new NotSupportedException("Type " + kind + " is not supported by the PostgreSQL provider.");
            }
        }

        private static string TypeName(TypeUsage type) => StoreTypeName(((PrimitiveType)type.EdmType).PrimitiveTypeKind);

        internal static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case int _: return Convert.ToString(value, CultureInfo.InvariantCulture);
                case byte _: case sbyte _: case short _: return "CAST(" + Convert.ToString(value, CultureInfo.InvariantCulture) + " AS int2)";
                case long l: return "CAST(" + l.ToString(CultureInfo.InvariantCulture) + " AS int8)";
                case decimal d: return "CAST(" + d.ToString(CultureInfo.InvariantCulture) + " AS numeric)";
                case double d: return "CAST('" + d.ToString("R", CultureInfo.InvariantCulture) + "' AS float8)";
                case float f: return "CAST('" + f.ToString("R", CultureInfo.InvariantCulture) + "' AS float4)";
                // Six fractional digits truncate a DateTime constant's last tick digit:
                // 12:00:00.1234567 becomes 12:00:00.123456, where SQL Server's datetime2 keeps all
                // seven.
                case DateTime t: return "TIMESTAMP '" + t.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset t: return "TIMESTAMPTZ '" + t.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture) + "'";
                case TimeSpan t: return "CAST('" + t.TotalSeconds.ToString("R", CultureInfo.InvariantCulture) + " seconds' AS interval)";
                case Guid g: return "CAST('" + g + "' AS uuid)";
                case byte[] bytes: return "decode('" + BitConverter.ToString(bytes).Replace("-", "") + "', 'hex')";
                default: throw new NotSupportedException("Constant of type " + value.GetType() + " is not supported by the PostgreSQL provider.");
            }
        }

        private string Parameter(object value, TypeUsage type)
        {
            var parameter = CreateParameter("p" + Parameters.Count, type, value ?? DBNull.Value);
            Parameters.Add(parameter);
            return "@" + parameter.ParameterName;
        }

        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            NpgsqlDbType dbType;
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: dbType = NpgsqlDbType.Boolean; break;
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: dbType = NpgsqlDbType.Smallint; break;
                case PrimitiveTypeKind.Int32: dbType = NpgsqlDbType.Integer; break;
                case PrimitiveTypeKind.Int64: dbType = NpgsqlDbType.Bigint; break;
                case PrimitiveTypeKind.Single: dbType = NpgsqlDbType.Real; break;
                case PrimitiveTypeKind.Double: dbType = NpgsqlDbType.Double; break;
                case PrimitiveTypeKind.Decimal: dbType = NpgsqlDbType.Numeric; break;
                case PrimitiveTypeKind.Binary: dbType = NpgsqlDbType.Bytea; break;
                case PrimitiveTypeKind.Guid: dbType = NpgsqlDbType.Uuid; break;
                case PrimitiveTypeKind.DateTime: dbType = NpgsqlDbType.Timestamp; break;
                case PrimitiveTypeKind.DateTimeOffset: dbType = NpgsqlDbType.TimestampTz; break;
                case PrimitiveTypeKind.Time: dbType = NpgsqlDbType.Interval; break;
                // Strings and any other unmatched kind go as text with no size, precision or
                // scale, where SqlProviderServices sets Size from the MaxLength facet and
                // precision and scale for decimals.
                default: dbType = NpgsqlDbType.Text; break;
            }
            var parameter = new NpgsqlParameter(name, dbType);
            if (value != null) parameter.Value = value;
            return parameter;
        }
    }
}
