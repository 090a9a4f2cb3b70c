// Stand-in for SQL Server: builds the tokens of a TDS reply and sends it in packets.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Ответ TDS: токены собираются в памяти и уходят пакетами согласованного размера</summary>
    internal sealed class TdsWriter
    {
        public const byte TypeNVarChar = 0xE7, TypeVarBinary = 0xA5, TypeIntN = 0x26, TypeBitN = 0x68, TypeGuid = 0x24, TypeDateTimeN = 0x6F;

        /// <summary>SQL_Latin1_General_CP1_CI_AS</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>Начало отсчёта дней в значениях datetime</summary>
        public static readonly DateTime BaseDate = new DateTime(1900, 1, 1);

        private readonly MemoryStream _buffer = new MemoryStream();

        public void Byte(int value)
        {
            _buffer.WriteByte((byte)value);
        }

        public void Bytes(byte[] value)
        {
            _buffer.Write(value, 0, value.Length);
        }

        public void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void Int(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void Long(long value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>Строка с длиной в байте (в символах)</summary>
        public void BVarChar(string value)
        {
            Byte(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>Строка с длиной в двух байтах (в символах)</summary>
        public void UsVarChar(string value)
        {
            UShort(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>Токен с длиной в двух байтах перед содержимым</summary>
        public void Token(byte token, Action<TdsWriter> content)
        {
            var inner = new TdsWriter();
            content(inner);
            Byte(token);
            UShort((int)inner._buffer.Length);
            inner._buffer.WriteTo(_buffer);
        }

        /// <summary>DONE, DONEPROC или DONEINPROC</summary>
        public void Done(byte token, int status, int currentCommand, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(currentCommand);
            Long(rowCount);
        }

        public void Error(int number, string message)
        {
            Token(0xAA, t =>
            {
                t.Int(number);
                t.Byte(1);
                t.Byte(16);
                t.UsVarChar(message.Length > 4000 ? message.Substring(0, 4000) : message);
                t.BVarChar("SqlServerStandIn");
                t.BVarChar(string.Empty);
                t.Int(1);
            });
        }

        /// <summary>TYPE_INFO столбца результата</summary>
        public void TypeInfo(byte type, int size)
        {
            Byte(type);
            switch (type)
            {
                case TypeNVarChar:
                    UShort(0xFFFF);
                    Bytes(Collation);
                    break;
                case TypeVarBinary:
                    UShort(0xFFFF);
                    break;
                default:
                    Byte(size);
                    break;
            }
        }

        /// <summary>Значение столбца результата в формате его TYPE_INFO</summary>
        public void Value(byte type, int size, object value)
        {
            if (value == null || value is DBNull)
            {
                if (type == TypeNVarChar || type == TypeVarBinary)
                {
                    Long(-1);
                }
                else
                {
                    Byte(0);
                }
                return;
            }

            switch (type)
            {
                case TypeNVarChar:
                    Plp(Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case TypeVarBinary:
                    Plp((byte[])value);
                    break;
                case TypeIntN when size == 4:
                    Byte(4);
                    Int(Convert.ToInt32(value));
                    break;
                case TypeIntN:
                    Byte(8);
                    Long(Convert.ToInt64(value));
                    break;
                case TypeBitN:
                    Byte(1);
                    Byte(Convert.ToBoolean(value) ? 1 : 0);
                    break;
                case TypeGuid:
                    Byte(16);
                    Bytes(((Guid)value).ToByteArray());
                    break;
                case TypeDateTimeN:
                    var date = (DateTime)value;
                    Byte(8);
                    Int((date.Date - BaseDate).Days);
                    Int((int)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
            }
        }

        /// <summary>Значение частями (PLP): длина, один кусок, завершающий ноль</summary>
        private void Plp(byte[] data)
        {
            Long(data.Length);
            if (data.Length > 0)
            {
                Int(data.Length);
                Bytes(data);
            }
            Int(0);
        }

        /// <summary>Отправить накопленное сообщение пакетами не длиннее packetSize</summary>
        public void Send(Stream stream, byte messageType, int packetSize)
        {
            var data = _buffer.ToArray();
            var offset = 0;
            byte packetId = 1;
            do
            {
                var length = Math.Min(packetSize - 8, data.Length - offset);
                var last = offset + length == data.Length;
                // The SPID bytes are always 0 here, whereas SQL Server puts the session's id in
                // them.
                var header = new byte[] { messageType, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
                stream.Write(header, 0, header.Length);
                stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
            stream.Flush();
            _buffer.SetLength(0);
        }
    }
}
