// Stands in for SQL Server's front end: the TDS listener that System.Data.SqlClient talks to (MS-TDS 7.4).
// It listens on 127.0.0.1:1433 (or the port given as the first argument), answers PRELOGIN without encryption,
// takes the database, user and password of LOGIN7 for an Npgsql connection to PostgreSQL on 127.0.0.1:5432
// (PGPORT overrides the port), and runs SQL batches and sp_executesql calls there after the SQL Server ->
// PostgreSQL translation of the EF provider stand-in. Results go back as COLMETADATA/ROW/DONE tokens, counts
// as DONE counts, PostgreSQL errors as ERROR tokens. No encryption, MARS, transactions or stored procedures.
// Catalog view: sys.databases (name) lists PostgreSQL's databases.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EntityFramework.PostgreSQL;
using Npgsql;

namespace SqlServerTds
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server TDS stand-in listening on 127.0.0.1:{port}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    internal sealed class TdsSession
    {
        private const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, CI_AS, sort 52
        private static int _nextSpid = 51;

        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly int _spid = Interlocked.Increment(ref _nextSpid);
        private NpgsqlConnection _pg;
        private int _packetSize = 4096;
        private byte _packetId;

        public TdsSession(TcpClient client) { _client = client; _stream = client.GetStream(); }

        public void Run()
        {
            try
            {
                for (var message = ReadMessage(out var type); message != null; message = ReadMessage(out type))
                {
                    switch (type)
                    {
                        case PreLogin: Send(PreLoginReply()); break;
                        case Login7: if (!Login(message)) return; break;
                        case SqlBatch: Send(Execute(Utf16(message, HeadersLength(message), message.Length - HeadersLength(message)), new List<NpgsqlParameter>(), false)); break;
                        case Rpc: Send(RpcCall(message)); break;
                        // An attention is read only after the previous request has been fully
                        // answered, so nothing is cancelled here; SQL Server stops the running
                        // batch when one arrives and then acknowledges it.
                        case Attention: Send(Tokens(w => Done(w, 0xFD, DoneAttn, 0))); break;
                        default: Send(Error("TDS message type " + type + " is not supported by this SQL Server stand-in.", 0xFD)); break;
                    }
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally
            {
                _pg?.Dispose();
                _client.Close();
            }
        }

        // ---- packets (MS-TDS 2.2.3: 8-byte header, big-endian length, status bit 0 = end of message) ----

        private byte[] ReadMessage(out byte type)
        {
            var body = new MemoryStream();
            type = 0;
            var header = new byte[8];
            do
            {
                if (!ReadFull(header, 8)) return null;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(data, data.Length)) return null;
                body.Write(data, 0, data.Length);
            } while ((header[1] & 1) == 0);
            return body.ToArray();
        }

        private bool ReadFull(byte[] buffer, int count)
        {
            for (var read = 0; read < count;)
            {
                var n = _stream.Read(buffer, read, count - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            var room = _packetSize - 8;
            for (var offset = 0; offset == 0 || offset < payload.Length; offset += room)
            {
                var n = Math.Min(room, payload.Length - offset);
                var last = offset + n >= payload.Length;
                var length = n + 8;
                _stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, (byte)(_spid >> 8), (byte)_spid, ++_packetId, 0 }, 0, 8);
                _stream.Write(payload, offset, n);
            }
            _stream.Flush();
        }

        // ---- PRELOGIN (2.2.6.5): version, no encryption, no instance check, no MARS ----

        private static byte[] PreLoginReply()
        {
            var options = new (byte Token, byte[] Data)[]
            {
                (0, new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }), // VERSION 12.0.2000
                (1, new byte[] { 2 }),                        // ENCRYPTION: ENCRYPT_NOT_SUP
                (2, new byte[] { 0 }),                        // INSTOPT: instance matches
                (4, new byte[] { 0 }),                        // MARS off
            };
            var ms = new MemoryStream();
            var offset = options.Length * 5 + 1;
            foreach (var o in options)
            {
                ms.Write(new[] { o.Token, (byte)(offset >> 8), (byte)offset, (byte)(o.Data.Length >> 8), (byte)o.Data.Length }, 0, 5);
                offset += o.Data.Length;
            }
            ms.WriteByte(0xFF);
            foreach (var o in options) ms.Write(o.Data, 0, o.Data.Length);
            return ms.ToArray();
        }

        // ---- LOGIN7 (2.2.6.4): offsets/lengths (in characters) of the login's strings, password scrambled ----

        private bool Login(byte[] m)
        {
            string Field(int at) => Utf16(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
            var user = Field(40);
            var passwordBytes = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (var i = 0; i < passwordBytes.Length; i++)
            {
                var b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                passwordBytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            var database = Field(68);
            if (database.Length == 0) database = "postgres"; // SQL Server's default database is master
            try
            {
                _pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
                {
                    Host = "127.0.0.1",
                    Port = int.TryParse(Environment.GetEnvironmentVariable("PGPORT"), out var port) ? port : 5432,
                    Database = database,
                    Username = user,
                    Password = Encoding.Unicode.GetString(passwordBytes),
                    Pooling = false, // one PostgreSQL session per TDS session, as SQL Server has; SqlClient pools on its side
                }.ConnectionString);
                _pg.Open();
            }
            catch (Exception e)
            {
                // SQL Server reports a failed login as error 18456, class 14, state 1, with the
                // text Login failed for user; here the state is 14, Error fixes the class at 16,
                // and the text is PostgreSQL's.
                Send(Error(Message(e), 0xFD, 18456, 14));
                return false;
            }
            Send(Tokens(w =>
            {
                // SQL Server also sends a language ENVCHANGE and INFO messages 5701 and 5703 with
                // its login reply; this reply carries only database, collation and packet size.
                EnvChange(w, 1, Ucs2Bytes(database, true), new byte[] { 0 });
                EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
                EnvChange(w, 4, Ucs2Bytes(_packetSize.ToString(CultureInfo.InvariantCulture), true), Ucs2Bytes("4096", true));
                var name = Ucs2Bytes("Microsoft SQL Server", true);
                w.Write((byte)0xAD);
                w.Write((ushort)(1 + 4 + name.Length + 4));
                w.Write((byte)1);                              // SQL_TSQL
                w.Write(new byte[] { 0x74, 0, 0, 4 });         // TDS 7.4 (big-endian here)
                w.Write(name);
                w.Write(new byte[] { 12, 0, 0x07, 0xD0 });
                Done(w, 0xFD, 0, 0);
            }));
            return true;
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        // ---- RPC (2.2.6.6): only sp_executesql (proc id 10): @stmt, @params, then the parameters' values ----

        private byte[] RpcCall(byte[] m)
        {
            var r = new BinaryReader(new MemoryStream(m));
            r.BaseStream.Position = HeadersLength(m);
            var nameLength = r.ReadUInt16();
            var proc = nameLength == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16(); // option flags
            var values = new List<(string Name, object Value)>();
            // Reading stops at a batch separator (0xFF or 0x80), so only the first RPC of a
            // request runs, while SQL Server runs each one in turn.
            while (r.BaseStream.Position < m.Length && m[r.BaseStream.Position] != 0xFF && m[r.BaseStream.Position] != 0x80)
            {
                var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                // The status flags are skipped, so output parameters get no RETURNVALUE token,
                // which SQL Server sends back for each of them.
                r.ReadByte(); // status flags
                values.Add((name, TdsTypes.ReadValue(r)));
            }
            if ((proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) || values.Count == 0)
                return Error("Only sp_executesql is supported by this SQL Server stand-in, not " + proc + ".", 0xFE);
            // The @params declarations in values[1] are not read, so each parameter's type comes
            // from the value sent; SQL Server parses them and converts or rejects values that do
            // not match.
            var parameters = values.Skip(2).Select(v => new NpgsqlParameter(v.Name.TrimStart('@'), v.Value ?? DBNull.Value)).ToList();
            return Execute(Convert.ToString(values[0].Value), parameters, true);
        }

        // ---- running SQL on PostgreSQL and answering with result sets, counts and errors ----

        private byte[] Execute(string sql, List<NpgsqlParameter> parameters, bool rpc)
        {
            var done = rpc ? (byte)0xFF : (byte)0xFD;
            var results = new List<(string[] Names, Type[] Types, List<object[]> Rows)>();
            var counts = new List<ulong>();
            try
            {
                using (var command = new NpgsqlCommand(PgMigrationSqlGenerator.FromTSql(CatalogViews(sql)), _pg))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    using (var reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            var result = (Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(),
                                          Enumerable.Range(0, reader.FieldCount).Select(reader.GetFieldType).ToArray(), new List<object[]>());
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                result.Item3.Add(row);
                            }
                            results.Add(result);
                        } while (reader.NextResult());
                        reader.Close();
                        // Counts of non-SELECT statements go after all result sets, not in
                        // statement order as SQL Server sends them, with a DONE or DONEINPROC
                        // token after each statement.
                        counts.AddRange(reader.Statements.Where(s => s.StatementType != StatementType.Select).Select(s => (ulong)s.Rows));
                    }
                }
            }
            catch (Exception e)
            {
                // A failure drops every result already read and answers with the error alone,
                // whereas SQL Server has already streamed the results of statements that ran
                // before it.
                return Error(Message(e), rpc ? (byte)0xFE : (byte)0xFD);
            }
            return Tokens(w =>
            {
                foreach (var (names, types, rows) in results)
                {
                    var columns = names.Select((n, i) => TdsTypes.Column(n, types[i], rows.Select(row => row[i]))).ToArray();
                    w.Write((byte)0x81);
                    w.Write((ushort)columns.Length);
                    foreach (var c in columns) c.WriteMetadata(w);
                    foreach (var row in rows)
                    {
                        w.Write((byte)0xD1);
                        for (var i = 0; i < columns.Length; i++) columns[i].WriteValue(w, row[i]);
                    }
                    Done(w, done, (ushort)(DoneMore | DoneCount), (ulong)rows.Count, 0xC1);
                }
                foreach (var count in counts) Done(w, done, (ushort)(DoneMore | DoneCount), count);
                if (rpc)
                {
                    w.Write((byte)0x79);
                    w.Write(0); // return status
                }
                Done(w, rpc ? (byte)0xFE : (byte)0xFD, 0, 0);
            });
        }

        private static string CatalogViews(string sql) =>
            Regex.Replace(sql, @"\bsys\.databases\b", "(SELECT datname AS name FROM pg_database WHERE NOT datistemplate) AS databases", RegexOptions.IgnoreCase);

        private static string Message(Exception e) => e is PostgresException p ? p.MessageText : e.Message;

        private static byte[] Error(string message, byte doneToken, int number = 50000, byte state = 1) => Tokens(w =>
        {
            var text = Ucs2Bytes(message, false);
            var server = Ucs2Bytes(Environment.MachineName, true);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4));
            w.Write(number);
            w.Write(state);
            w.Write((byte)16); // class: user-correctable error
            w.Write((ushort)message.Length);
            w.Write(text);
            w.Write(server);
            w.Write((byte)0); // no procedure
            w.Write(1);       // line
            Done(w, doneToken, DoneError, 0);
        });

        private static void Done(BinaryWriter w, byte token, ushort status, ulong count, ushort command = 0)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        private static byte[] Tokens(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) write(w);
            return ms.ToArray();
        }

        private static int HeadersLength(byte[] m) => m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0; // ALL_HEADERS (TDS 7.2+)

        private static string Utf16(byte[] m, int offset, int length) => Encoding.Unicode.GetString(m, offset, length);

        /// <summary>UCS-2 text, with a leading character count (B_VARCHAR) when asked.</summary>
        internal static byte[] Ucs2Bytes(string s, bool withCount)
        {
            if (withCount && s.Length > 255) s = s.Substring(0, 255);
            var bytes = Encoding.Unicode.GetBytes(s);
            return withCount ? new[] { (byte)s.Length }.Concat(bytes).ToArray() : bytes;
        }
    }

    /// <summary>TDS data types (MS-TDS 2.2.5.4): parameter values read from RPC calls, result columns written back.</summary>
    internal static class TdsTypes
    {
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        /// <summary>Reads a TYPE_INFO and then the value it describes (null for a NULL).</summary>
        public static object ReadValue(BinaryReader r)
        {
            var type = r.ReadByte();
            switch (type)
            {
                case 0x1F: return null;                                     // NULL
                case 0x30: return r.ReadByte();                             // TINYINT
                case 0x32: return r.ReadByte() != 0;                        // BIT
                case 0x34: return r.ReadInt16();                            // SMALLINT
                case 0x38: return r.ReadInt32();                            // INT
                case 0x7F: return r.ReadInt64();                            // BIGINT
                case 0x3B: return r.ReadSingle();                           // REAL
                case 0x3E: return r.ReadDouble();                           // FLOAT
                case 0x3D: return DateTime8(r);                             // DATETIME
                case 0x3C: return Money8(r);                                // MONEY
                case 0x28: return r.ReadByte() == 0 ? null : (object)Date(r); // DATE
                case 0x29: case 0x2A: case 0x2B:                            // TIME, DATETIME2, DATETIMEOFFSET
                {
                    var scale = r.ReadByte();
                    if (r.ReadByte() == 0) return null;
                    var time = Time(r, scale);
                    if (type == 0x29) return time;
                    var dt = Date(r) + time;
                    return type == 0x2A ? (object)dt : new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(r.ReadInt16()));
                }
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: case 0x6A: case 0x6C:
                {
                    r.ReadByte(); // max length
                    byte scale = 0;
                    if (type == 0x6A || type == 0x6C) { r.ReadByte(); scale = r.ReadByte(); }
                    var length = r.ReadByte();
                    if (length == 0) return null;
                    switch (type)
                    {
                        case 0x26: return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                        case 0x68: return r.ReadByte() != 0;
                        case 0x6D: return length == 4 ? r.ReadSingle() : (object)r.ReadDouble();
                        case 0x6F: return length == 4 ? Epoch1900.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16()) : DateTime8(r);
                        case 0x6E: return length == 4 ? r.ReadInt32() / 10000m : Money8(r);
                        case 0x24: return new Guid(r.ReadBytes(16));
                        default:
                            var positive = r.ReadByte() == 1;
                            var magnitude = new BigInteger(r.ReadBytes(length - 1).Concat(new byte[] { 0 }).ToArray());
                            var value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                            return positive ? value : -value;
                    }
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    var max = r.ReadUInt16();
                    var text = type != 0xA5 && type != 0xAD;
                    if (text) r.ReadBytes(5); // collation
                    byte[] data;
                    if (max == 0xFFFF) data = ReadPlp(r);
                    else
                    {
                        var length = r.ReadUInt16();
                        data = length == 0xFFFF ? null : r.ReadBytes(length);
                    }
                    if (data == null || !text) return data;
                    // varchar and char text is always decoded as code page 1252, while SQL Server
                    // uses the code page of the value's collation.
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                }
                default:
                    // Nothing in RpcCall catches this, so it reaches Run, which logs it and closes
                    // the connection without an ERROR token; SQL Server accepts types such as xml
                    // and sql_variant.
                    throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2") + " is not supported by this SQL Server stand-in.");
            }
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (var chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32()) ms.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
            return ms.ToArray();
        }

        private static DateTime DateTime8(BinaryReader r) => Epoch1900.AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0);
        private static decimal Money8(BinaryReader r) => (((long)r.ReadInt32() << 32) | r.ReadUInt32()) / 10000m;
        private static DateTime Date(BinaryReader r) => DateTime.MinValue.AddDays(r.ReadUInt16() | (r.ReadByte() << 16));

        private static TimeSpan Time(BinaryReader r, byte scale)
        {
            var bytes = r.ReadBytes(scale <= 2 ? 3 : scale <= 4 ? 4 : 5).Concat(new byte[8]).ToArray();
            return TimeSpan.FromTicks(BitConverter.ToInt64(bytes, 0) * (long)Math.Pow(10, 7 - scale));
        }

        /// <summary>A result column for a CLR type that Npgsql reads: its TYPE_INFO and how a value is written.</summary>
        public static TdsColumn Column(string name, Type type, IEnumerable<object> values)
        {
            if (type == typeof(int)) return new TdsColumn(name, new byte[] { 0x26, 4 }, (w, v) => { w.Write((byte)4); w.Write((int)v); });
            if (type == typeof(long)) return new TdsColumn(name, new byte[] { 0x26, 8 }, (w, v) => { w.Write((byte)8); w.Write((long)v); });
            if (type == typeof(short)) return new TdsColumn(name, new byte[] { 0x26, 2 }, (w, v) => { w.Write((byte)2); w.Write((short)v); });
            if (type == typeof(bool)) return new TdsColumn(name, new byte[] { 0x68, 1 }, (w, v) => { w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); });
            if (type == typeof(double)) return new TdsColumn(name, new byte[] { 0x6D, 8 }, (w, v) => { w.Write((byte)8); w.Write((double)v); });
            if (type == typeof(float)) return new TdsColumn(name, new byte[] { 0x6D, 4 }, (w, v) => { w.Write((byte)4); w.Write((float)v); });
            if (type == typeof(Guid)) return new TdsColumn(name, new byte[] { 0x24, 16 }, (w, v) => { w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); });
            // Every DateTime is sent as DATETIME in 1/300-second steps: 0.5 s, or 5,000,000 ticks,
            // becomes 5,000,000 * 3 / 100000 = 150; a SQL Server datetime2 column would keep 100
            // ns.
            if (type == typeof(DateTime)) return new TdsColumn(name, new byte[] { 0x6F, 8 }, (w, v) =>
            {
                var t = (DateTime)v - Epoch1900;
                w.Write((byte)8);
                w.Write((int)Math.Floor(t.TotalDays));
                w.Write((uint)Math.Round((t - TimeSpan.FromDays(Math.Floor(t.TotalDays))).Ticks * 3 / 100000.0));
            });
            if (type == typeof(decimal))
            {
                // The column's scale is the largest scale among its values (PostgreSQL numerics carry their own).
                var scale = (byte)values.OfType<decimal>().Select(d => (decimal.GetBits(d)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
                // Precision is always 38, where SQL Server sends the column's declared precision
                // and scale; 1.5 (mantissa 15, scale 1) in a scale-2 column is sent as 15 * 10 =
                // 150.
                return new TdsColumn(name, new byte[] { 0x6A, 17, 38, scale }, (w, v) =>
                {
                    var d = (decimal)v;
                    var bits = decimal.GetBits(d);
                    var magnitude = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0])
                                    * BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(magnitude.ToByteArray().Concat(new byte[16]).Take(16).ToArray());
                });
            }
            if (type == typeof(byte[])) return new TdsColumn(name, new byte[] { 0xA5, 0xFF, 0xFF }, (w, v) => WritePlp(w, (byte[])v), true);
            // Text and everything else: nvarchar(max), as text.
            return new TdsColumn(name, new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 },
                (w, v) => WritePlp(w, Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture))), true);
        }

        private static void WritePlp(BinaryWriter w, byte[] data)
        {
            w.Write((ulong)data.Length);
            if (data.Length > 0)
            {
                w.Write((uint)data.Length);
                w.Write(data);
            }
            w.Write(0u);
        }
    }

    internal sealed class TdsColumn
    {
        private readonly string _name;
        private readonly byte[] _typeInfo;
        private readonly Action<BinaryWriter, object> _write;
        private readonly bool _plp;

        public TdsColumn(string name, byte[] typeInfo, Action<BinaryWriter, object> write, bool plp = false)
        {
            _name = name;
            _typeInfo = typeInfo;
            _write = write;
            _plp = plp;
        }

        public void WriteMetadata(BinaryWriter w)
        {
            w.Write(0u);           // user type
            // Every column is flagged nullable, while SQL Server sets this flag from the column's
            // definition.
            w.Write((ushort)1);    // flags: nullable
            w.Write(_typeInfo);
            w.Write(TdsSession.Ucs2Bytes(_name ?? "", true));
        }

        public void WriteValue(BinaryWriter w, object value)
        {
            if (value == null || value is DBNull)
            {
                if (_plp) w.Write(ulong.MaxValue);
                else w.Write((byte)0);
            }
            else _write(w, value);
        }
    }
}
