// Stand-in for Microsoft SQL Server, which can't run on these machines. It serves only what the OAP
// library sends over TDS 7.4, in clear, on 127.0.0.1: PRELOGIN, LOGIN7, SQL batches, RPC calls of
// sp_executesql and of the stored procedures in the schema file, and transaction requests. SQLite does
// the SQL work on one in-memory database, shared by all client connections.
// Start: dotnet run --project stubs/SqlServer -- [PORT] [SCHEMA]   (defaults: 1433 and src/OAP.sql)
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
var database = new Database(args.Length > 1 ? args[1] : "src/OAP.sql");
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(new Session(client, database).Run) { IsBackground = true }.Start();
}

/// <summary>The shared in-memory database, made from the schema file, and its stored procedures.</summary>
class Database
{
    public const string ConnectionString = "Data Source=oap;Mode=Memory;Cache=Shared";
    public readonly Dictionary<string, string> Procedures = new(StringComparer.OrdinalIgnoreCase);
    // Kept open so that the in-memory database lives as long as the server.
    readonly SqliteConnection keep = new(ConnectionString);

    public Database(string schemaFile)
    {
        keep.Open();
        foreach (var batch in Regex.Split(File.ReadAllText(schemaFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            // Procedure bodies are kept as the text after AS and later run by SQLite, and the
            // other batches run with only IDENTITY(1,1) PRIMARY KEY rewritten. SQL Server would
            // instead compile and check this T-SQL when the batch is created.
            var procedure = Regex.Match(batch, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)\s.*?\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (procedure.Success)
                Procedures[procedure.Groups[1].Value] = procedure.Groups[2].Value;
            else if (batch.Trim().Length > 0)
                new SqliteCommand(Regex.Replace(batch, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase), keep).ExecuteNonQuery();
        }
    }
}

/// <summary>A TDS token stream under construction (little-endian, as TDS tokens are).</summary>
class Tokens : BinaryWriter
{
    public Tokens() : base(new MemoryStream()) { }
    public byte[] ToArray() => ((MemoryStream)BaseStream).ToArray();
    public void BVarChar(string s) { Write((byte)s.Length); Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { Write((ushort)s.Length); Write(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, int status, int command, long rows)
    {
        Write(token); Write((ushort)status); Write((ushort)command); Write(rows);
    }

    /// <summary>A token whose body follows a two-byte length.</summary>
    public void Token(byte token, Action<Tokens> body)
    {
        var inner = new Tokens();
        body(inner);
        var bytes = inner.ToArray();
        Write(token); Write((ushort)bytes.Length); Write(bytes);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, e =>
    {
        e.Write(type); e.Write((byte)newValue.Length); e.Write(newValue); e.Write((byte)oldValue.Length); e.Write(oldValue);
    });

    public void EnvChange(byte type, string newValue, string oldValue) => Token(0xE3, e =>
    {
        e.Write(type); e.BVarChar(newValue); e.BVarChar(oldValue);
    });
}

/// <summary>One client connection, with its own SQLite connection and so its own transaction.</summary>
class Session(TcpClient client, Database database)
{
    const int PacketSize = 4096;
    // Latin1_General_CI_AS with sort id 52: the client sends varchar in code page 1252.
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly Encoding Ansi = Encoding.GetEncoding(1252);
    static readonly DateTime Epoch = new(1900, 1, 1);
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    readonly NetworkStream stream = client.GetStream();
    readonly SqliteConnection sql = new(Database.ConnectionString);
    SqliteTransaction? transaction;
    long transactionId;

    public void Run()
    {
        using (client)
        using (sql)
        {
            try
            {
                sql.Open();
                while (true)
                {
                    var data = ReadMessage(out byte type);
                    Send(type switch
                    {
                        0x12 => [0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02],
                        0x10 => Login(),
                        0x01 => Execute(Encoding.Unicode.GetString(data, BitConverter.ToInt32(data), data.Length - BitConverter.ToInt32(data)), [], false),
                        0x03 => Rpc(data),
                        0x0E => Transaction(data),
                        _ => Finish(new Tokens(), 0xFD, 0x20, 0),
                    });
                }
            }
            catch (Exception e) when (e is IOException or EndOfStreamException or SocketException)
            {
                // The client closed the connection.
            }
        }
    }

    /// <summary>Reads one message, which may span several packets; the reset flag needs no action.</summary>
    byte[] ReadMessage(out byte type)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            type = header[0];
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            body.Write(part);
        } while ((header[1] & 1) == 0);
        return body.ToArray();
    }

    void Send(byte[] payload)
    {
        const int size = PacketSize - 8;
        byte id = 1;
        for (int offset = 0; offset == 0 || offset < payload.Length; offset += size)
        {
            int length = Math.Min(size, payload.Length - offset);
            byte last = (byte)(offset + length >= payload.Length ? 1 : 0);
            stream.Write([0x04, last, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0]);
            stream.Write(payload, offset, length);
        }
    }

    static byte[] Finish(Tokens t, byte token, int status, long rows)
    {
        t.Done(token, status, 0, rows);
        return t.ToArray();
    }

    /// <summary>
    /// Any LOGIN7 is accepted without being read: the user name and password go unchecked, and the
    /// database is always reported as OAP. SQL Server, by contrast, rejects a failed login and
    /// switches to the requested database.
    /// </summary>
    byte[] Login()
    {
        var t = new Tokens();
        t.EnvChange(1, "OAP", "master");
        t.EnvChange(7, Collation, []);
        t.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        t.Token(0xAD, e =>
        {
            e.Write((byte)1); e.Write(new byte[] { 0x74, 0, 0, 4 }); e.BVarChar("OAP SQL Server stand-in"); e.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        });
        return Finish(t, 0xFD, 0, 0);
    }

    /// <summary>
    /// Only begin (5) and commit (7) are told apart here, and any other request rolls back the
    /// whole transaction. SQL Server handles other requests, such as save points, differently.
    /// </summary>
    byte[] Transaction(byte[] data)
    {
        var t = new Tokens();
        int request = BitConverter.ToUInt16(data, BitConverter.ToInt32(data));
        var descriptor = BitConverter.GetBytes(request == 5 ? ++transactionId : transactionId);
        if (request == 5)
        {
            transaction = sql.BeginTransaction();
            t.EnvChange(8, descriptor, []);
        }
        else
        {
            if (request == 7) transaction!.Commit(); else transaction!.Rollback();
            transaction.Dispose();
            transaction = null;
            t.EnvChange((byte)(request == 7 ? 9 : 10), [], descriptor);
        }
        return Finish(t, 0xFD, 0, 0);
    }

    /// <summary>An RPC request: sp_executesql (proc id 10) or a stored procedure by name.</summary>
    byte[] Rpc(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data));
        r.ReadBytes(r.ReadInt32() - 4);
        int nameLength = r.ReadUInt16();
        string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var parameters = new List<SqliteParameter>();
        while (r.BaseStream.Position < data.Length && data[r.BaseStream.Position] < 0x80)
        {
            string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            parameters.Add(new SqliteParameter(parameter, ReadValue(r) ?? DBNull.Value));
        }
        if (name == "sp_executesql")
            return Execute(parameters[0].Value as string, parameters.Skip(2), true);
        return Execute(database.Procedures.GetValueOrDefault(name), parameters, true);
    }

    /// <summary>One parameter value, after its TYPE_INFO; dates become text yyyy-MM-dd HH:mm:ss.</summary>
    static object? ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68: // INTN, BITN
                {
                    r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    if (type == 0x68) return r.ReadByte() != 0;
                    return length switch { 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
                }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                {
                    r.ReadBytes(2);
                    byte scale = r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    bool negative = r.ReadByte() == 0;
                    var mantissa = new byte[16];
                    r.Read(mantissa, 0, length - 1);
                    // DECIMAL and NUMERIC parameters reach SQLite as double, so digits beyond
                    // double precision are rounded, whereas SQL Server keeps them exact.
                    return (double)new decimal(BitConverter.ToInt32(mantissa, 0), BitConverter.ToInt32(mantissa, 4), BitConverter.ToInt32(mantissa, 8), negative, scale);
                }
            case 0x6F: // DATETIMN: smalldatetime (4) or datetime (8)
                {
                    r.ReadByte();
                    int length = r.ReadByte();
                    if (length == 0) return null;
                    var date = length == 4 ? Epoch.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                                           : Epoch.AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0);
                    return date.ToString("yyyy-MM-dd HH:mm:ss", Invariant);
                }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: // varchar, char, nvarchar, nchar
                {
                    int max = r.ReadUInt16();
                    r.ReadBytes(5);
                    byte[]? bytes;
                    if (max == 0xFFFF) // (max): chunks after the total length
                    {
                        bytes = null;
                        if (r.ReadUInt64() != ulong.MaxValue)
                        {
                            var all = new MemoryStream();
                            for (int chunk; (chunk = r.ReadInt32()) != 0;) all.Write(r.ReadBytes(chunk));
                            bytes = all.ToArray();
                        }
                    }
                    else
                    {
                        int length = r.ReadUInt16();
                        bytes = length == 0xFFFF ? null : r.ReadBytes(length);
                    }
                    return bytes == null ? null : (type >= 0xE7 ? Encoding.Unicode : Ansi).GetString(bytes);
                }
            default:
                throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    /// <summary>Runs SQL in SQLite and answers its result sets, or an ERROR token for its failure.</summary>
    byte[] Execute(string? text, IEnumerable<SqliteParameter> parameters, bool rpc)
    {
        var t = new Tokens();
        long affected = -1;
        try
        {
            using var command = new SqliteCommand(text ?? throw new InvalidOperationException("Could not find stored procedure."), sql, transaction);
            command.Parameters.AddRange(parameters);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0)
                    t.Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, WriteResult(t, reader));
            } while (reader.NextResult());
            affected = reader.RecordsAffected;
        }
        catch (Exception e) when (e is not IOException)
        {
            // Every failure is sent as error 50000, state 1, severity 16, carrying the SQLite
            // message. SQL Server sends the number and severity of the actual error.
            t.Token(0xAA, error =>
            {
                error.Write(50000); error.Write((byte)1); error.Write((byte)16); error.UsVarChar(e.Message);
                error.BVarChar("OAP"); error.BVarChar(""); error.Write(1);
            });
            return Finish(t, rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
        }
        // The return status is always 0, and no output parameters are sent, unlike SQL Server,
        // which returns a procedure's RETURN value and its output parameters.
        if (rpc) { t.Write((byte)0x79); t.Write(0); }
        return Finish(t, rpc ? (byte)0xFE : (byte)0xFD, affected >= 0 ? 0x10 : 0, Math.Max(affected, 0));
    }

    /// <summary>COLMETADATA and ROWs of one result set, typed from each column's declared type.</summary>
    static int WriteResult(Tokens t, SqliteDataReader reader)
    {
        int n = reader.FieldCount;
        var types = Enumerable.Range(0, n).Select(i => reader.GetDataTypeName(i).ToLowerInvariant()).ToArray();
        var kinds = types.Select(type => type.Contains("date") ? 'd' : type == "bit" ? 'b' : type.StartsWith("decimal") || type.StartsWith("numeric") ? 'm' : type.Contains("int") ? 'i' : 's').ToArray();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[n];
            reader.GetValues(row);
            rows.Add(row);
        }
        var scales = new byte[n];
        t.Write((byte)0x81); t.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            // Every column is described as nullable and reduced to datetime, bit, 4-byte int,
            // decimal(38) or nvarchar(4000), so bigint, float and declared lengths come out
            // differently from SQL Server. A decimal column's scale is the largest found in its
            // rows, not the declared one.
            t.Write(0); t.Write((ushort)1); // user type; flags: nullable
            switch (kinds[i])
            {
                case 'd': t.Write((byte)0x6F); t.Write((byte)8); break;
                case 'b': t.Write((byte)0x68); t.Write((byte)1); break;
                case 'i': t.Write((byte)0x26); t.Write((byte)4); break;
                case 'm':
                    scales[i] = (byte)rows.Where(row => row[i] is not DBNull).Select(row => decimal.GetBits(Convert.ToDecimal(row[i], Invariant))[3] >> 16 & 0xFF).DefaultIfEmpty(0).Max();
                    t.Write((byte)0x6A); t.Write((byte)17); t.Write((byte)38); t.Write(scales[i]);
                    break;
                default: t.Write((byte)0xE7); t.Write((ushort)8000); t.Write(Collation); break;
            }
            t.BVarChar(reader.GetName(i));
        }
        foreach (var row in rows)
        {
            t.Write((byte)0xD1);
            for (int i = 0; i < n; i++)
            {
                object value = row[i];
                if (value is DBNull)
                {
                    if (kinds[i] == 's') t.Write(ushort.MaxValue); else t.Write((byte)0);
                    continue;
                }
                switch (kinds[i])
                {
                    case 'd':
                        var date = DateTime.Parse(Convert.ToString(value, Invariant)!, Invariant);
                        t.Write((byte)8); t.Write((date.Date - Epoch).Days); t.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    case 'b': t.Write((byte)1); t.Write((byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
                    case 'i': t.Write((byte)4); t.Write(Convert.ToInt32(value, Invariant)); break;
                    case 'm':
                        var number = Convert.ToDecimal(value, Invariant);
                        var bits = decimal.GetBits(decimal.Round(Math.Abs(number) * (decimal)Math.Pow(10, scales[i])));
                        t.Write((byte)17); t.Write((byte)(number < 0 ? 0 : 1)); t.Write(bits[0]); t.Write(bits[1]); t.Write(bits[2]); t.Write(0);
                        break;
                    default:
                        var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, Invariant)!);
                        t.Write((ushort)bytes.Length); t.Write(bytes);
                        break;
                }
            }
        }
        return rows.Count;
    }
}
