// Stand-in for Microsoft SQL Server: builds TDS response tokens.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Little-endian token stream of one TDS response message (packet type 0x04).
    /// </summary>
    internal class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;

        /// <summary>
        /// LCID 0x0409, case-insensitive, sort id 52 (SQL_Latin1_General_CP1_CI_AS).
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray()
        {
            return stream.ToArray();
        }

        public void Byte(int value)
        {
            stream.WriteByte((byte)value);
        }

        public void UShort(int value)
        {
            Byte(value);
            Byte(value >> 8);
        }

        public void Int(int value)
        {
            UShort(value);
            UShort(value >> 16);
        }

        public void Long(long value)
        {
            Int((int)value);
            Int((int)(value >> 32));
        }

        public void Bytes(byte[] value)
        {
            stream.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Length in characters as one byte, then UCS-2.
        /// </summary>
        public void BVarChar(string value)
        {
            Byte(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarChar(string value)
        {
            UShort(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// Writes a token whose body starts with its ushort length.
        /// </summary>
        public void Token(int token, Action<TokenWriter> body)
        {
            TokenWriter inner = new TokenWriter();
            body(inner);
            byte[] bytes = inner.ToArray();
            Byte(token);
            UShort(bytes.Length);
            Bytes(bytes);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Token(0xE3, w =>
            {
                w.Byte(type);
                w.BVarChar(newValue);
                w.BVarChar(oldValue);
            });
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Token(0xE3, w =>
            {
                w.Byte(type);
                w.Byte(newValue.Length);
                w.Bytes(newValue);
                w.Byte(oldValue.Length);
                w.Bytes(oldValue);
            });
        }

        public void Done(int token, int status, int currentCommand, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(currentCommand);
            Long(rowCount);
        }

        public void Error(int number, int severity, string message)
        {
            Token(0xAA, w =>
            {
                w.Int(number);
                // State is always 1 here, and so is the line number below, where SQL Server gives
                // the error's own state and its line in the batch.
                w.Byte(1);          // state
                w.Byte(severity);
                w.UsVarChar(message);
                w.BVarChar(Environment.MachineName);
                w.BVarChar("");     // procedure
                w.Int(1);           // line
            });
        }

        /// <summary>
        /// COLMETADATA for the CLR types the MariaDB reader gives, and the matching ROW tokens.
        /// Strings and binary values go as nvarchar(max) / varbinary(max).
        /// </summary>
        public void Columns(string[] names, Type[] types, int[] scales)
        {
            Byte(0x81);
            UShort(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Int(0);             // user type
                // Every column is marked nullable here, where SQL Server reports each column's
                // real nullability.
                UShort(0x0009);     // nullable, updatable unknown
                Type type = types[i];
                if (type == typeof(bool)) { Byte(0x68); Byte(1); }
                else if (type == typeof(byte)) { Byte(0x26); Byte(1); }
                else if (type == typeof(sbyte) || type == typeof(short)) { Byte(0x26); Byte(2); }
                else if (type == typeof(ushort) || type == typeof(int)) { Byte(0x26); Byte(4); }
                else if (type == typeof(uint) || type == typeof(long)) { Byte(0x26); Byte(8); }
                else if (type == typeof(float)) { Byte(0x6D); Byte(4); }
                else if (type == typeof(double)) { Byte(0x6D); Byte(8); }
                else if (type == typeof(decimal) || type == typeof(ulong)) { Byte(0x6C); Byte(17); Byte(38); Byte(scales[i]); }
                else if (type == typeof(DateTime)) { Byte(0x2A); Byte(7); }
                else if (type == typeof(Guid)) { Byte(0x24); Byte(16); }
                else if (type == typeof(byte[])) { Byte(0xA5); UShort(0xFFFF); }
                else { Byte(0xE7); UShort(0xFFFF); Bytes(Collation); }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, Type[] types, int[] scales)
        {
            Byte(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                Type type = types[i];
                bool isNull = value == null || value is DBNull;

                if (type == typeof(byte[]))
                    Plp(isNull ? null : (byte[])value);
                else if (!IsFixed(type))
                    Plp(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                else if (isNull)
                    Byte(0);
                else if (type == typeof(bool)) { Byte(1); Byte((bool)value ? 1 : 0); }
                else if (type == typeof(byte)) { Byte(1); Byte((byte)value); }
                else if (type == typeof(sbyte) || type == typeof(short)) { Byte(2); UShort(Convert.ToInt16(value)); }
                else if (type == typeof(ushort) || type == typeof(int)) { Byte(4); Int(Convert.ToInt32(value)); }
                else if (type == typeof(uint) || type == typeof(long)) { Byte(8); Long(Convert.ToInt64(value)); }
                else if (type == typeof(float)) { Byte(4); Bytes(BitConverter.GetBytes((float)value)); }
                else if (type == typeof(double)) { Byte(8); Bytes(BitConverter.GetBytes((double)value)); }
                else if (type == typeof(decimal) || type == typeof(ulong)) Decimal(Convert.ToDecimal(value), scales[i]);
                else if (type == typeof(DateTime)) DateTime2((DateTime)value);
                else if (type == typeof(Guid)) { Byte(16); Bytes(((Guid)value).ToByteArray()); }
            }
        }

        private static bool IsFixed(Type type)
        {
            return type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        /// <summary>
        /// Sign byte and a 16-byte magnitude scaled to the column's scale.
        /// </summary>
        private void Decimal(decimal value, int scale)
        {
            decimal scaled = Math.Round(value, scale);
            for (int i = 0; i < scale; i++)
                scaled *= 10;
            int[] bits = decimal.GetBits(decimal.Truncate(scaled));
            Byte(17);
            Byte(scaled < 0 ? 0 : 1);
            Int(bits[0]);
            Int(bits[1]);
            Int(bits[2]);
            Int(0);
        }

        /// <summary>
        /// Scale 7: 5 bytes of 100 ns ticks since midnight, 3 bytes of days since 0001-01-01.
        /// </summary>
        private void DateTime2(DateTime value)
        {
            long ticks = value.TimeOfDay.Ticks;
            int days = (int)(value.Date.Ticks / TimeSpan.TicksPerDay);
            Byte(8);
            for (int i = 0; i < 5; i++)
                Byte((int)(ticks >> (8 * i)));
            Byte(days);
            Byte(days >> 8);
            Byte(days >> 16);
        }

        /// <summary>
        /// Partially length-prefixed value: total length, one chunk, terminator; null is all ones.
        /// </summary>
        private void Plp(byte[] value)
        {
            if (value == null)
            {
                Long(-1);
                return;
            }
            Long(value.Length);
            if (value.Length > 0)
            {
                Int(value.Length);
                Bytes(value);
            }
            Int(0);
        }
    }
}
