// Stand-in for SQL Server: one client connection speaking TDS 7.4 without encryption. It answers
// PRELOGIN and LOGIN7 (one SQL login), SQL batches and RPC sp_executesql, with column metadata,
// rows, done and error tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly SqliteDatabases _databases;
        private readonly string _user, _password;
        private SqliteSession _session;

        public TdsSession(TcpClient client, SqliteDatabases databases, string user, string password)
        {
            _client = client;
            _stream = client.GetStream();
            _databases = databases;
            _user = user;
            _password = password;
        }

        public void Run()
        {
            try
            {
                while (ReadMessage(out byte type, out byte status, out byte[] payload))
                {
                    // A reused pooled connection only clears FMTONLY here. SQL Server also drops
                    // temp tables and restores the login's database and SET options.
                    if ((status & 0x08) != 0) _session?.Reset();
                    switch (type)
                    {
                        case PreLogin: Send(PreLoginReply()); break;
                        case Login7: Send(LoginReply(payload)); break;
                        case Batch: Send(Results(Utf16(payload, AllHeadersLength(payload)), new Dictionary<string, object>(), false)); break;
                        case Rpc: Send(RpcReply(payload)); break;
                        // Each request runs to the end before the next is read, so an attention
                        // cancels nothing and is only acknowledged.
                        case Attention: Send(Done(0xFD, DoneAttention, 0)); break;
                        default: Send(Error(50000, "Tipo de mensaje TDS no admitido: " + type).Concat(Done(0xFD, DoneError, 0)).ToArray()); break;
                    }
                }
            }
            catch (IOException) { }
            finally
            {
                _session?.Dispose();
                _client.Close();
            }
        }

        private bool ReadMessage(out byte type, out byte status, out byte[] payload)
        {
            MemoryStream message = new MemoryStream();
            type = status = 0;
            payload = null;
            byte[] header = new byte[8];
            do
            {
                if (_stream.ReadAtLeast(header, 8, false) < 8)
                    return false;
                if (message.Length == 0) { type = header[0]; status = header[1]; }
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                _stream.ReadExactly(body);
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        private void Send(byte[] data)
        {
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                _stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                _stream.Write(data, offset, length);
            }
        }

        private static byte[] PreLoginReply()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then the terminator.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            TokenWriter writer = new TokenWriter();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                writer.Bytes((byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length);
                offset += options[i].Length;
            }
            writer.Bytes(0xFF);
            foreach (byte[] option in options) writer.Bytes(option);
            return writer.ToArray();
        }

        private byte[] LoginReply(byte[] login)
        {
            string Field(int position) => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, position), BitConverter.ToUInt16(login, position + 2) * 2);
            string user = Field(40), database = Field(68);
            byte[] password = login.Skip(BitConverter.ToUInt16(login, 44)).Take(BitConverter.ToUInt16(login, 46) * 2)
                .Select(b => (byte)(((b ^ 0xA5) >> 4) | (((b ^ 0xA5) & 0x0F) << 4))).ToArray();
            if (!string.Equals(user, _user, StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(password) != _password)
                return Error(18456, "Login failed for user '" + user + "'.", 14).Concat(Done(0xFD, DoneError, 0)).ToArray();
            if (database.Length == 0) database = "master";
            try
            {
                _session = _databases.Open(database);
            }
            catch (StandInError ex)
            {
                return Error(ex.Number, ex.Message, 11).Concat(Done(0xFD, DoneError, 0)).ToArray();
            }

            TokenWriter writer = new TokenWriter();
            writer.EnvChange(1, Encoding.Unicode.GetBytes(database), Encoding.Unicode.GetBytes("master"), true);
            writer.EnvChange(7, Collation, new byte[0], false);
            byte[] program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            writer.Bytes(0xAD).UInt16(1 + 4 + 1 + program.Length + 4).Bytes(1, 0x74, 0, 0, 4).Bytes((byte)(program.Length / 2)).Bytes(program).Bytes(15, 0, 0x07, 0xD0);
            // The packet size is always 4096, whatever the client asks for, while SQL Server
            // grants the requested size within its limits.
            writer.EnvChange(4, Encoding.Unicode.GetBytes(PacketSize.ToString()), Encoding.Unicode.GetBytes(PacketSize.ToString()), true);
            return writer.Bytes(Done(0xFD, DoneFinal, 0)).ToArray();
        }

        private static int AllHeadersLength(byte[] payload) => BitConverter.ToInt32(payload, 0);

        private static string Utf16(byte[] data, int offset) => Encoding.Unicode.GetString(data, offset, data.Length - offset);

        /// <summary>RPC sp_executesql: the statement, its parameter declarations, then the values.</summary>
        private byte[] RpcReply(byte[] payload)
        {
            int position = AllHeadersLength(payload);
            ushort nameLength = BitConverter.ToUInt16(payload, position);
            position += 2;
            // Only sp_executesql runs, whether named or given as id 10. Any other procedure is
            // reported missing, though SQL Server would run it.
            string procedure = nameLength == 0xFFFF ? (BitConverter.ToUInt16(payload, position) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(payload, position, nameLength * 2);
            position += nameLength == 0xFFFF ? 2 : nameLength * 2;
            position += 2;
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                return Error(2812, "Could not find stored procedure '" + procedure + "'.").Concat(Done(0xFE, DoneError, 0)).ToArray();

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            ParameterReader reader = new ParameterReader(payload, position);
            while (reader.More)
                parameters.Add(reader.Next());
            string statement = (string)parameters[0].Value;
            return Results(statement, parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value), true);
        }

        private byte[] Results(string sql, IDictionary<string, object> parameters, bool procedure)
        {
            TokenWriter writer = new TokenWriter();
            byte done = procedure ? (byte)0xFF : (byte)0xFD;
            try
            {
                if (_session == null)
                    throw new StandInError(18456, "Login failed for user ''.");
                foreach (StatementResult result in _session.Execute(sql, parameters, procedure))
                {
                    if (result.Names != null)
                        WriteResultSet(writer, result);
                    writer.Bytes(Done(done, (ushort)(DoneMore | DoneCount), result.Names != null ? result.Rows.Count : result.RecordsAffected));
                }
                if (procedure)
                    writer.Bytes(0x79).Int32(0);
                writer.Bytes(Done(procedure ? (byte)0xFE : (byte)0xFD, DoneFinal, 0));
            }
            catch (StandInError ex)
            {
                // An error drops the results of the batch's earlier statements, which SQL Server
                // sends before the error. Their changes still stay.
                writer.Bytes(Error(ex.Number, ex.Message)).Bytes(Done(procedure ? (byte)0xFE : (byte)0xFD, DoneError, 0));
            }
            return writer.ToArray();
        }

        private static void WriteResultSet(TokenWriter writer, StatementResult result)
        {
            bool[] plp = new bool[result.Names.Length];
            writer.Bytes(0x81).UInt16(result.Names.Length);
            for (int i = 0; i < result.Names.Length; i++)
            {
                writer.Int32(0).UInt16(0x0001 | 0x0008);
                switch (result.Types[i])
                {
                    case ColumnType.Int: writer.Bytes(0x26, 4); break;
                    case ColumnType.BigInt: writer.Bytes(0x26, 8); break;
                    case ColumnType.Bit: writer.Bytes(0x68, 1); break;
                    case ColumnType.Float: writer.Bytes(0x6D, 8); break;
                    // Precision is always 38 and the scale comes from the values, where SQL Server
                    // reports the declared ones.
                    case ColumnType.Decimal: writer.Bytes(0x6A, 17, 38, result.Scales[i]); break;
                    case ColumnType.DateTime: writer.Bytes(0x6F, 8); break;
                    case ColumnType.VarBinary: writer.Bytes(0xA5).UInt16(8000); break;
                    default:
                        // Text is sent as nvarchar(max) only when some row exceeds 4000
                        // characters, and never under FMTONLY. SQL Server follows the declared
                        // type.
                        plp[i] = result.Rows.Any(row => Convert.ToString(row[i], CultureInfo.InvariantCulture).Length > 4000);
                        writer.Bytes(0xE7).UInt16(plp[i] ? 0xFFFF : 8000).Bytes(Collation);
                        break;
                }
                writer.BVarChar(result.Names[i]);
            }
            foreach (object[] row in result.Rows)
            {
                writer.Bytes(0xD1);
                for (int i = 0; i < row.Length; i++)
                    WriteValue(writer, result.Types[i], result.Scales[i], plp[i], row[i]);
            }
        }

        private static void WriteValue(TokenWriter writer, ColumnType type, byte scale, bool plp, object value)
        {
            bool isNull = value == null || value == DBNull.Value;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case ColumnType.Int: if (isNull) writer.Bytes(0); else writer.Bytes(4).Int32(Convert.ToInt32(value, invariant)); break;
                case ColumnType.BigInt: if (isNull) writer.Bytes(0); else writer.Bytes(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(value, invariant))); break;
                case ColumnType.Bit:
                    if (isNull) writer.Bytes(0);
                    else writer.Bytes(1, (byte)(value is string flag ? (flag == "1" || flag.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : (Convert.ToDouble(value, invariant) != 0 ? 1 : 0)));
                    break;
                case ColumnType.Float: if (isNull) writer.Bytes(0); else writer.Bytes(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value, invariant))); break;
                case ColumnType.Decimal:
                    if (isNull) { writer.Bytes(0); break; }
                    decimal number = Math.Round(Convert.ToDecimal(value, invariant), scale);
                    BigInteger magnitude = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, scale));
                    byte[] bytes = new byte[16];
                    magnitude.ToByteArray(true).CopyTo(bytes, 0);
                    writer.Bytes(17, (byte)(number < 0 ? 0 : 1)).Bytes(bytes);
                    break;
                case ColumnType.DateTime:
                    if (isNull) { writer.Bytes(0); break; }
                    DateTime date = value is string s ? DateTime.Parse(s, invariant) : Convert.ToDateTime(value, invariant);
                    writer.Bytes(8).Int32((date.Date - SqlEpoch).Days).Int32((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case ColumnType.VarBinary:
                    if (isNull) writer.UInt16(0xFFFF); else writer.UInt16(((byte[])value).Length).Bytes((byte[])value);
                    break;
                default:
                    byte[] text = isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
                    if (!plp)
                        writer.UInt16(isNull ? 0xFFFF : text.Length).Bytes(text ?? new byte[0]);
                    else if (isNull)
                        writer.Bytes(BitConverter.GetBytes(ulong.MaxValue));
                    else
                        writer.Bytes(BitConverter.GetBytes((ulong)text.Length)).Int32(text.Length).Bytes(text).Int32(0);
                    break;
            }
        }

        private static byte[] Done(byte token, ushort status, long count)
        {
            return new TokenWriter().Bytes(token).UInt16(status).UInt16(0).Bytes(BitConverter.GetBytes(count)).ToArray();
        }

        private static byte[] Error(int number, string message, byte severity = 16)
        {
            TokenWriter body = new TokenWriter().Int32(number).Bytes(1, severity).UsVarChar(message).BVarChar("SQLSTANDIN").BVarChar("").Int32(1);
            byte[] data = body.ToArray();
            return new TokenWriter().Bytes(0xAA).UInt16(data.Length).Bytes(data).ToArray();
        }
    }

    internal sealed class TokenWriter
    {
        private readonly MemoryStream _data = new MemoryStream();

        public TokenWriter Bytes(params byte[] bytes) { _data.Write(bytes, 0, bytes.Length); return this; }
        public TokenWriter UInt16(int value) => Bytes(BitConverter.GetBytes((ushort)value));
        public TokenWriter Int32(int value) => Bytes(BitConverter.GetBytes(value));
        public TokenWriter BVarChar(string text) => Bytes((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text));
        public TokenWriter UsVarChar(string text) => UInt16(text.Length).Bytes(Encoding.Unicode.GetBytes(text));
        public byte[] ToArray() => _data.ToArray();

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool characters)
        {
            int divisor = characters ? 2 : 1;
            Bytes(0xE3).UInt16(3 + newValue.Length + oldValue.Length).Bytes(type, (byte)(newValue.Length / divisor)).Bytes(newValue).Bytes((byte)(oldValue.Length / divisor)).Bytes(oldValue);
        }
    }

    /// <summary>Reads the parameters of an RPC request, each with its TDS type information.</summary>
    internal sealed class ParameterReader
    {
        private readonly byte[] _data;
        private int _position;

        public ParameterReader(byte[] data, int position) { _data = data; _position = position; }

        public bool More => _position < _data.Length;

        private byte Byte() => _data[_position++];
        private ushort UInt16() { ushort value = BitConverter.ToUInt16(_data, _position); _position += 2; return value; }
        private byte[] Take(int count) { byte[] value = _data.Skip(_position).Take(count).ToArray(); _position += count; return value; }

        public KeyValuePair<string, object> Next()
        {
            string name = Encoding.Unicode.GetString(Take(Byte() * 2));
            Byte(); // status flags
            byte type = Byte();
            object value;
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    Byte();
                    byte[] bytes = Take(Byte());
                    value = bytes.Length == 0 ? null : Fixed(type, bytes);
                    break;
                }
                case 0x6A: case 0x6C:
                {
                    Byte();
                    Byte();
                    byte scale = Byte();
                    byte[] bytes = Take(Byte());
                    // These values arrive scaled but are kept as double, so digits past double
                    // precision are lost, where SQL Server keeps them exact.
                    value = bytes.Length == 0 ? null : (double)((decimal)new BigInteger(bytes.Skip(1).ToArray(), true) / (decimal)Math.Pow(10, scale) * (bytes[0] == 1 ? 1 : -1));
                    break;
                }
                case 0x28:
                {
                    byte[] bytes = Take(Byte());
                    value = bytes.Length == 0 ? null : Iso(new DateTime(1, 1, 1).AddDays(bytes[0] | bytes[1] << 8 | bytes[2] << 16));
                    break;
                }
                case 0x2A:
                {
                    byte scale = Byte();
                    byte[] bytes = Take(Byte());
                    if (bytes.Length == 0) { value = null; break; }
                    long time = 0;
                    for (int i = bytes.Length - 4; i >= 0; i--) time = time << 8 | bytes[i];
                    int days = bytes[^3] | bytes[^2] << 8 | bytes[^1] << 16;
                    value = Iso(new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale)));
                    break;
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    ushort maxLength = UInt16();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text) Take(5);
                    byte[] bytes = maxLength == 0xFFFF ? Plp() : Short();
                    value = bytes == null ? null : !text ? bytes : (object)(type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes));
                    break;
                }
                default:
                    throw new StandInError(50000, "Tipo de parámetro no admitido: 0x" + type.ToString("X2"));
            }
            return new KeyValuePair<string, object>(name, value);
        }

        private byte[] Short()
        {
            ushort length = UInt16();
            return length == 0xFFFF ? null : Take(length);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(_data, _position);
            _position += 8;
            if (total == ulong.MaxValue)
                return null;
            MemoryStream value = new MemoryStream();
            for (int chunk = BitConverter.ToInt32(_data, _position); chunk != 0; chunk = BitConverter.ToInt32(_data, _position))
            {
                _position += 4;
                value.Write(Take(chunk));
            }
            _position += 4;
            return value.ToArray();
        }

        private static object Fixed(byte type, byte[] bytes)
        {
            switch (type)
            {
                case 0x24: return new Guid(bytes).ToString();
                case 0x68: return bytes[0] != 0 ? 1L : 0L;
                case 0x6D: return bytes.Length == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                case 0x6E: return (bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0) : (long)BitConverter.ToInt32(bytes, 0) << 32 | BitConverter.ToUInt32(bytes, 4)) / 10000.0;
                case 0x6F:
                    return bytes.Length == 4
                        ? Iso(new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2)))
                        : Iso(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) / 0.3)));
                default:
                    return bytes.Length == 1 ? bytes[0] : bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0) : bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0) : (object)BitConverter.ToInt64(bytes, 0);
            }
        }

        /// <summary>Date-times are kept as ISO text, which compares in order.</summary>
        private static string Iso(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
    }
}
