// Stands in for SQL Server, which can't be had here: listens on 127.0.0.1:1433, speaks just enough TDS
// for the web service's SqlClient, and hands each stored procedure call on to MariaDB (staffapp.sql
// holds the schema, the procedures and seed data) as CALL name(?, ...), sending back every result set.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

const string MariaDb = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=staffapp;Password=staffapp;Database=staffapp";
byte[] collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    try
    {
        while (true)
        {
            var (type, message) = Receive(stream);
            var answer = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            switch (type)
            {
                case 0x12: // PRELOGIN: VERSION, ENCRYPTION = not supported, INSTOPT, MARS = off
                    answer.Write([0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                                  11, 0, 0, 0, 0, 0, 2, 0, 0]);
                    break;
                case 0x10: // LOGIN7, any login: collation, LOGINACK for TDS 7.4, DONE
                    // Unlike SQL Server, which checks the login name and password and answers a
                    // bad login with an error, the stub accepts every LOGIN7 and never reads its
                    // body.
                    answer.Write([0xE3, 8, 0, 7, 5, .. collation, 0]);
                    answer.Write((byte)0xAD);
                    answer.Write((ushort)(1 + 4 + 1 + 2 * 7 + 4));
                    answer.Write([1, 0x74, 0, 0, 4]);
                    WriteBVarChar(answer, "StandIn");
                    answer.Write([11, 0, 0, 0]);
                    WriteDone(answer, 0xFD, 0, 0);
                    break;
                case 0x03: // RPC: a procedure by name, or sp_executesql with "EXEC name @p0, ..."
                    var (name, values) = ReadRpc(message);
                    Call(answer, name, values);
                    break;
                case 0x01: // SQL batch "EXEC name" (a call with no values)
                    var text = Encoding.Unicode.GetString(message.AsSpan(BitConverter.ToInt32(message))); // after ALL_HEADERS
                    Call(answer, ProcedureName(text), []);
                    break;
                default:
                    WriteDone(answer, 0xFD, 0, 0);
                    break;
            }
            Send(stream, ((MemoryStream)answer.BaseStream).ToArray());
        }
    }
    catch (IOException)
    {
        // the client closed the connection
    }
}

// A message may come in several packets: 8-byte header (type, status with bit 0 = last, big-endian length).
(byte Type, byte[] Message) Receive(Stream stream)
{
    var message = new MemoryStream();
    var header = new byte[8];
    do
    {
        stream.ReadExactly(header);
        var body = new byte[(header[2] << 8 | header[3]) - 8];
        stream.ReadExactly(body);
        message.Write(body);
    } while ((header[1] & 1) == 0);
    return (header[0], message.ToArray());
}

void Send(Stream stream, byte[] message)
{
    const int size = 4096 - 8;
    byte packetId = 1;
    int offset = 0;
    do
    {
        int length = Math.Min(size, message.Length - offset);
        bool last = offset + length == message.Length;
        stream.Write([4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0]);
        stream.Write(message, offset, length);
        offset += length;
    } while (offset < message.Length);
}

(string Name, List<object?> Values) ReadRpc(byte[] message)
{
    var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
    reader.BaseStream.Position = reader.ReadUInt32(); // ALL_HEADERS, whose first value is its length
    ushort nameLength = reader.ReadUInt16();
    string name = nameLength == 0xFFFF ? "#" + reader.ReadUInt16() : ReadUnicode(reader, nameLength);
    reader.ReadUInt16(); // option flags
    var values = new List<object?>();
    while (reader.BaseStream.Position < message.Length)
    {
        ReadUnicode(reader, reader.ReadByte()); // parameter name
        reader.ReadByte(); // status
        values.Add(ReadValue(reader));
    }
    if (name == "#10") // sp_executesql: the text, the declarations, then the values
    {
        name = ((string)values[0]!).Substring("EXEC ".Length).Split(' ')[0];
        values.RemoveRange(0, 2);
    }
    return (ProcedureName(name), values);
}

object? ReadValue(BinaryReader reader)
{
    byte type = reader.ReadByte();
    switch (type)
    {
        case 0xE7: // NVARCHAR: max length, collation; nvarchar(max) comes as PLP
            ushort max = reader.ReadUInt16();
            reader.ReadBytes(5);
            if (max == 0xFFFF)
            {
                ulong total = reader.ReadUInt64();
                if (total == ulong.MaxValue)
                    return null;
                var plp = new MemoryStream();
                for (uint chunk = reader.ReadUInt32(); chunk > 0; chunk = reader.ReadUInt32())
                    plp.Write(reader.ReadBytes((int)chunk));
                return Encoding.Unicode.GetString(plp.ToArray());
            }
            ushort length = reader.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
        case 0x26: // INTN
            reader.ReadByte();
            return reader.ReadByte() switch
            {
                0 => null,
                1 => reader.ReadByte(),
                2 => reader.ReadInt16(),
                4 => reader.ReadInt32(),
                _ => reader.ReadInt64(),
            };
        case 0x22: // IMAGE
            reader.ReadInt32();
            int size = reader.ReadInt32();
            return size == -1 ? null : reader.ReadBytes(size);
        default:
            throw new NotSupportedException($"parameter type 0x{type:X2}");
    }
}

// "[dbo].[usp_x]" or "usp_x" -> "usp_x"
string ProcedureName(string text) => text.Trim().Split(' ')[^1].Split('.')[^1].Trim('[', ']');

void Call(BinaryWriter answer, string name, List<object?> values)
{
    try
    {
        using var connection = new MySqlConnection(MariaDb);
        connection.Open();
        using var command = new MySqlCommand($"CALL `{name}`({string.Join(", ", values.Select(_ => "?"))})", connection);
        foreach (var value in values)
            command.Parameters.Add(new MySqlParameter { Value = value ?? DBNull.Value });
        using var reader = command.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0)
                continue;
            // COLMETADATA: every column nvarchar(max), nullable
            answer.Write((byte)0x81);
            answer.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                answer.Write(0u);
                answer.Write((ushort)1);
                // SQL Server describes each column with its own type (int, datetime, varbinary and
                // so on); here every column is sent as text whatever its MariaDB type, and a
                // DateTime becomes a date string with or without a time of day.
                answer.Write((byte)0xE7);
                answer.Write((ushort)0xFFFF);
                answer.Write(collation);
                WriteBVarChar(answer, reader.GetName(i));
            }
            ulong rows = 0;
            for (; reader.Read(); rows++)
            {
                answer.Write((byte)0xD1);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        answer.Write(ulong.MaxValue);
                        continue;
                    }
                    var value = reader.GetValue(i);
                    var bytes = Encoding.Unicode.GetBytes(value is DateTime date
                        ? date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss")
                        : Convert.ToString(value, CultureInfo.InvariantCulture)!);
                    answer.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        answer.Write(bytes.Length);
                        answer.Write(bytes);
                    }
                    answer.Write(0);
                }
            }
            WriteDone(answer, 0xFF, 0x11, rows); // DONEINPROC: more, count
        } while (reader.NextResult());
        // SQL Server sends the procedure's own RETURN value here; the stub always sends 0.
        answer.Write([0x79, 0, 0, 0, 0]); // RETURNSTATUS 0
        WriteDone(answer, 0xFE, 0, 0);
    }
    catch (MySqlException e)
    {
        Console.WriteLine($"{name}: {e.Message}");
        answer.BaseStream.SetLength(0);
        // ERROR: number, state, class 16, message, server, procedure, line
        var message = e.Message.Length > 2000 ? e.Message[..2000] : e.Message;
        answer.Write((byte)0xAA);
        answer.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * 7 + 1 + 2 * name.Length + 4));
        // SQL Server reports its own error numbers and the severity the error carries; the stub
        // sends MariaDB's number plus 50000, and always state 1 with class 16.
        answer.Write(50000 + e.Number);
        answer.Write([1, 16]);
        answer.Write((ushort)message.Length);
        answer.Write(Encoding.Unicode.GetBytes(message));
        WriteBVarChar(answer, "StandIn");
        WriteBVarChar(answer, name);
        answer.Write(0);
        WriteDone(answer, 0xFE, 2, 0); // DONEPROC: error
    }
}

void WriteDone(BinaryWriter answer, byte token, ushort status, ulong rows)
{
    answer.Write(token);
    answer.Write(status);
    answer.Write((ushort)0);
    answer.Write(rows);
}

void WriteBVarChar(BinaryWriter answer, string text)
{
    answer.Write((byte)text.Length);
    answer.Write(Encoding.Unicode.GetBytes(text));
}

string ReadUnicode(BinaryReader reader, int length) => Encoding.Unicode.GetString(reader.ReadBytes(2 * length));
