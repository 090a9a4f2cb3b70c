// Stand-in for SQL Server: one client connection of System.Data.SqlClient, served by one MariaDB session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>Сеанс TDS: PRELOGIN, LOGIN7, пакеты SQL и вызовы хранимых процедур (RPC)</summary>
    internal sealed class TdsSession
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TabularResult = 0x04;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20, SelectCommand = 0xC1;

        private static readonly Regex DeadlockPriority = new Regex(@"^\s*SET\s+DEADLOCK_PRIORITY\s+(-?\d+)\s*;?\s*$", RegexOptions.IgnoreCase);

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _mariaDbConnectionString;
        private readonly TdsWriter _reply = new TdsWriter();
        private MySqlConnection _db;
        private int _packetSize = 4096;

        public TdsSession(TcpClient client, string mariaDbConnectionString)
        {
            _client = client;
            _stream = client.GetStream();
            _mariaDbConnectionString = mariaDbConnectionString + ";AllowUserVariables=True;Pooling=False;GuidFormat=Char36";
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var message = ReadMessage(out var type, out var reset);
                    if (reset && _db != null)
                    {
                        _db.ResetConnectionAsync().GetAwaiter().GetResult();
                    }

                    switch (type)
                    {
                        case PreLogin:
                            PreLoginReply();
                            break;
                        case Login7:
                            Respond(Done, () => LoginReply(message));
                            break;
                        case SqlBatch:
                            Respond(Done, () => RunBatch(message));
                            break;
                        case Rpc:
                            Respond(DoneProc, () => RunRpc(message));
                            break;
                        case Attention:
                            _reply.Done(Done, DoneAttention, 0, 0);
                            break;
                        default:
                            Respond(Done, () => throw new NotSupportedException("Unsupported TDS message type " + type));
                            break;
                    }
                    _reply.Send(_stream, TabularResult, _packetSize);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                _db?.Dispose();
                _client.Dispose();
            }
        }

        /// <summary>Сообщение из одного или нескольких пакетов; флаг сброса подключения берётся из первого</summary>
        private byte[] ReadMessage(out byte type, out bool reset)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            _stream.ReadExactly(header);
            type = header[0];
            reset = (header[1] & 0x18) != 0;
            while (true)
            {
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                _stream.ReadExactly(body);
                message.Write(body);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
                _stream.ReadExactly(header);
            }
        }

        /// <summary>Ошибка MariaDB или разбора запроса уходит клиенту как ошибка SQL</summary>
        private void Respond(byte doneToken, Action request)
        {
            try
            {
                request();
            }
            catch (MySqlException ex)
            {
                // Any MariaDB error number other than the two mapped here reaches the client
                // unchanged, so it sees MariaDB numbers that SQL Server would not report.
                _reply.Error(ex.Number == 1213 ? 1205 : ex.Number == 1062 ? 2601 : ex.Number, ex.Message);
                _reply.Done(doneToken, DoneError, 0, 0);
            }
            catch (Exception ex) when (!(ex is IOException))
            {
                _reply.Error(50000, ex.Message);
                _reply.Done(doneToken, DoneError, 0, 0);
            }
        }

        private void PreLoginReply()
        {
            // VERSION, ENCRYPTION = not supported, INSTOPT = ok, MARS = off
            _reply.Bytes(new byte[]
            {
                0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                15, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00
            });
        }

        private void LoginReply(byte[] message)
        {
            // Only the packet size is taken from LOGIN7; user, password and requested database are
            // ignored. Unlike SQL Server, any login succeeds, and the database reported is
            // whatever the MariaDB connection string opens.
            _packetSize = BitConverter.ToInt32(message, 8);
            _db = new MySqlConnection(_mariaDbConnectionString);
            _db.Open();

            _reply.Token(0xE3, t => { t.Byte(1); t.BVarChar(_db.Database); t.BVarChar("master"); });
            _reply.Token(0xE3, t => { t.Byte(7); t.Byte(TdsWriter.Collation.Length); t.Bytes(TdsWriter.Collation); t.Byte(0); });
            _reply.Token(0xE3, t => { t.Byte(4); t.BVarChar(_packetSize.ToString()); t.BVarChar("4096"); });
            _reply.Token(0xAD, t =>
            {
                t.Byte(1);
                t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar("Microsoft SQL Server");
                t.Bytes(new byte[] { 15, 0, 0, 0 });
            });
            _reply.Done(Done, 0, 0, 0);
        }

        private void RunBatch(byte[] message)
        {
            var headersLength = BitConverter.ToInt32(message, 0);
            var text = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
            var deadlockPriority = DeadlockPriority.Match(text);
            if (deadlockPriority.Success)
            {
                // Unlike SQL Server, the priority only goes into a MariaDB user variable and has
                // no effect on which session a deadlock picks.
                text = "SET @deadlock_priority = " + deadlockPriority.Groups[1].Value;
            }
            Execute(text, Array.Empty<MySqlParameter>(), Done, Done);
        }

        private void RunRpc(byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(reader.ReadInt32() - 4);
            var nameLength = reader.ReadUInt16();
            if (nameLength == 0xFFFF)
            {
                // Unlike SQL Server, which also accepts well-known procedures by id here, only
                // calls by name are served.
                throw new NotSupportedException("Procedures called by id are not supported");
            }
            var procedure = Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2)).Replace("[", "").Replace("]", "");
            // Only a dbo. prefix is removed; any other schema stays part of the name looked up
            // below.
            if (procedure.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
            {
                procedure = procedure.Substring(4);
            }
            reader.ReadUInt16();

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2)).TrimStart('@');
                reader.ReadByte();
                values[name] = ReadValue(reader);
            }

            var parameterNames = new List<string>();
            using (var command = new MySqlCommand(
                "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() " +
                "AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", _db))
            {
                command.Parameters.AddWithValue("@name", procedure);
                using (var names = command.ExecuteReader())
                {
                    while (names.Read())
                    {
                        parameterNames.Add(names.GetString(0));
                    }
                }
            }

            // Arguments are matched by name to the procedure's declared parameters. Unlike SQL
            // Server, unknown names are silently dropped and omitted parameters become NULL
            // instead of taking defaults or failing. Output values are never sent back.
            var arguments = parameterNames
                .Select((name, i) => new MySqlParameter("@__p" + i, values.TryGetValue(name, out var value) ? value : DBNull.Value))
                .ToArray();
            var sql = "CALL `" + procedure + "`(" + string.Join(", ", arguments.Select(a => a.ParameterName)) + ")";
            Execute(sql, arguments, DoneInProc, DoneProc);
        }

        /// <summary>Выполнить в MariaDB и вернуть каждый результирующий набор, затем число затронутых строк</summary>
        private void Execute(string sql, MySqlParameter[] parameters, byte resultDoneToken, byte lastDoneToken)
        {
            using (var command = new MySqlCommand(sql, _db))
            {
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            ResultSet(reader, resultDoneToken);
                        }
                    }
                    while (reader.NextResult());

                    var affected = reader.RecordsAffected;
                    _reply.Done(lastDoneToken, affected >= 0 ? DoneCount : 0, 0, Math.Max(affected, 0));
                }
            }
        }

        private void ResultSet(MySqlDataReader reader, byte doneToken)
        {
            var types = new (byte Type, int Size)[reader.FieldCount];
            _reply.Byte(0x81);
            _reply.UShort(types.Length);
            for (var i = 0; i < types.Length; i++)
            {
                types[i] = ColumnType(reader.GetFieldType(i));
                _reply.Int(0);
                _reply.UShort(0x0001);
                _reply.TypeInfo(types[i].Type, types[i].Size);
                _reply.BVarChar(reader.GetName(i));
            }

            long rows = 0;
            var row = new object[types.Length];
            while (reader.Read())
            {
                reader.GetValues(row);
                _reply.Byte(0xD1);
                for (var i = 0; i < types.Length; i++)
                {
                    _reply.Value(types[i].Type, types[i].Size, row[i]);
                }
                rows++;
            }
            _reply.Done(doneToken, DoneMore | DoneCount, SelectCommand, rows);
        }

        private static (byte Type, int Size) ColumnType(Type type)
        {
            if (type == typeof(bool)) return (TdsWriter.TypeBitN, 1);
            if (type == typeof(int) || type == typeof(short) || type == typeof(ushort) || type == typeof(sbyte) || type == typeof(byte)) return (TdsWriter.TypeIntN, 4);
            if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong)) return (TdsWriter.TypeIntN, 8);
            if (type == typeof(Guid)) return (TdsWriter.TypeGuid, 16);
            if (type == typeof(DateTime)) return (TdsWriter.TypeDateTimeN, 8);
            if (type == typeof(byte[])) return (TdsWriter.TypeVarBinary, 0);
            // Unlike SQL Server, every other type, such as decimal, double or float, goes to the
            // client as nvarchar text, where SQL Server would send numeric or float columns.
            return (TdsWriter.TypeNVarChar, 0);
        }

        /// <summary>TYPE_INFO и значение параметра RPC</summary>
        private static object ReadValue(BinaryReader reader)
        {
            var type = reader.ReadByte();
            switch (type)
            {
                case TdsWriter.TypeIntN:
                case TdsWriter.TypeBitN:
                case TdsWriter.TypeGuid:
                case TdsWriter.TypeDateTimeN:
                    reader.ReadByte();
                    var data = reader.ReadBytes(reader.ReadByte());
                    if (data.Length == 0) return DBNull.Value;
                    if (type == TdsWriter.TypeBitN) return data[0] != 0;
                    if (type == TdsWriter.TypeGuid) return new Guid(data).ToString();
                    if (type == TdsWriter.TypeDateTimeN) return TdsWriter.BaseDate.AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) * 10 / 3.0));
                    return data.Length == 8 ? BitConverter.ToInt64(data, 0) : data.Length == 4 ? BitConverter.ToInt32(data, 0) : data.Length == 2 ? BitConverter.ToInt16(data, 0) : data[0];
                case TdsWriter.TypeNVarChar:
                case TdsWriter.TypeVarBinary:
                    var maxLength = reader.ReadUInt16();
                    if (type == TdsWriter.TypeNVarChar) reader.ReadBytes(TdsWriter.Collation.Length);
                    var bytes = maxLength == 0xFFFF ? ReadPlp(reader) : ReadUShortValue(reader);
                    if (bytes == null) return DBNull.Value;
                    return type == TdsWriter.TypeNVarChar ? Encoding.Unicode.GetString(bytes) : (object)bytes;
                default:
                    throw new NotSupportedException(string.Format("Parameter type 0x{0:X2} is not supported", type));
            }
        }

        private static byte[] ReadUShortValue(BinaryReader reader)
        {
            var length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue) return null;
            var result = new MemoryStream();
            int chunk;
            while ((chunk = reader.ReadInt32()) != 0)
            {
                result.Write(reader.ReadBytes(chunk));
            }
            return result.ToArray();
        }
    }
}
