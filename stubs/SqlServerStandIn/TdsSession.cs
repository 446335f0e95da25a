// Stand-in for Microsoft SQL Server: one TDS 7.4 client connection, its requests run on MariaDB.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>
    /// Handles PRELOGIN, LOGIN7 (SQL or integrated NTLM login, any credentials accepted), SQL
    /// batches, sp_executesql RPCs, transaction manager requests and attention.
    /// </summary>
    internal class TdsSession
    {
        private readonly TcpClient client;
        private NetworkStream stream;
        private int packetSize = 4096;
        private MySqlConnection db;
        private string database;
        private long transactionId;

        public TdsSession(TcpClient client)
        {
            this.client = client;
        }

        public void Run()
        {
            try
            {
                stream = client.GetStream();
                byte type;
                byte[] payload;
                while ((payload = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(payload)) return; break;
                        case 0x01: SqlBatch(payload); break;
                        case 0x03: Rpc(payload); break;
                        case 0x0E: TransactionManager(payload); break;
                        case 0x06: Send(w => w.Done(0xFD, TokenWriter.DoneAttention, 0, 0)); break;
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Session ended: " + ex);
            }
            finally
            {
                if (db != null)
                    db.Dispose();
                client.Close();
            }
        }

        #region Packets

        /// <summary>
        /// Joins packets up to the one with the end-of-message status bit. Null at end of stream.
        /// </summary>
        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header))
                    return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int read = stream.Read(buffer, done, buffer.Length - done);
                if (read <= 0)
                    return false;
                done += read;
            }
            return true;
        }

        private void Send(Action<TokenWriter> build)
        {
            TokenWriter writer = new TokenWriter();
            build(writer);
            Send(writer.ToArray());
        }

        /// <summary>
        /// Sends one tabular response (type 0x04), split into packets of the negotiated size.
        /// </summary>
        private void Send(byte[] data)
        {
            int chunk = packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        #endregion

        #region Login

        /// <summary>
        /// VERSION, ENCRYPTION = not supported (so nothing is encrypted), INSTOPT, THREADID, MARS off.
        /// </summary>
        private void PreLogin()
        {
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            MemoryStream data = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                data.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            data.WriteByte(0xFF);
            foreach (byte[] option in options)
                data.Write(option, 0, option.Length);
            Send(data.ToArray());
        }

        private bool Login(byte[] login)
        {
            int requestedSize = BitConverter.ToInt32(login, 8);
            string requestedDatabase = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), 2 * BitConverter.ToUInt16(login, 70));
            string user = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 40), 2 * BitConverter.ToUInt16(login, 42));
            int sspiOffset = BitConverter.ToUInt16(login, 78);
            int sspiLength = BitConverter.ToUInt16(login, 80);
            if (sspiLength == 0xFFFF)
                sspiLength = BitConverter.ToInt32(login, 90);

            if (sspiLength > 0)
            {
                // Integrated security: one NTLM round, the AUTHENTICATE comes back in packet 0x11.
                byte[] sspi = new byte[sspiLength];
                Array.Copy(login, sspiOffset, sspi, 0, sspiLength);
                byte[] challenge = Ntlm.Challenge(sspi);
                Send(w =>
                {
                    w.Byte(0xED);
                    w.UShort(challenge.Length);
                    w.Bytes(challenge);
                });
                byte type;
                if (ReadMessage(out type) == null || type != 0x11)
                    return false;
                if (user.Length == 0)
                    user = Environment.UserName;
            }

            string name = requestedDatabase.Length > 0 ? requestedDatabase : "master";
            try
            {
                db = MariaDb.Open(name);
            }
            catch (MySqlException)
            {
                Send(w =>
                {
                    w.Error(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", name));
                    w.Error(18456, 14, string.Format("Login failed for user '{0}'.", user));
                    w.Done(0xFD, TokenWriter.DoneError, 0, 0);
                });
                return false;
            }

            database = name;
            string previousSize = packetSize.ToString();
            if (requestedSize >= 512 && requestedSize <= 32767)
                packetSize = requestedSize;
            Send(w =>
            {
                w.EnvChange(1, name, "master");
                w.EnvChange(7, TokenWriter.Collation, new byte[0]);
                w.EnvChange(2, "us_english", "");
                w.Token(0xAD, ack =>
                {
                    ack.Byte(1);                                    // SQL_TSQL
                    ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
                    ack.BVarChar("Microsoft SQL Server");
                    ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });    // 15.0.2000
                });
                w.EnvChange(4, packetSize.ToString(), previousSize);
                w.Done(0xFD, 0, 0, 0);
            });
            return true;
        }

        #endregion

        #region Requests

        /// <summary>
        /// ALL_HEADERS first (TDS 7.2+), then the UCS-2 batch text.
        /// </summary>
        private void SqlBatch(byte[] payload)
        {
            int start = SkipHeaders(payload);
            string text = Encoding.Unicode.GetString(payload, start, payload.Length - start);
            TokenWriter writer = new TokenWriter();

            string use = Translator.UseDatabase(text);
            if (use != null)
            {
                try
                {
                    db.ChangeDatabase(use);
                    writer.EnvChange(1, use, database);
                    database = use;
                    writer.Done(0xFD, 0, 0, 0);
                }
                catch (MySqlException)
                {
                    writer.Error(911, 16, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", use));
                    writer.Done(0xFD, TokenWriter.DoneError, 0, 0);
                }
            }
            else
            {
                long affected;
                if (Execute(Translator.Translate(text), null, writer, 0xFD, out affected))
                    writer.Done(0xFD, affected >= 0 ? TokenWriter.DoneCount : 0, TokenWriter.CmdInsert, Math.Max(affected, 0));
                else
                    writer.Done(0xFD, TokenWriter.DoneError, 0, 0);
            }
            Send(writer.ToArray());
        }

        /// <summary>
        /// Only sp_executesql (proc id 10): @stmt, @params declarations, then the named values.
        /// </summary>
        private void Rpc(byte[] payload)
        {
            Reader reader = new Reader(payload, SkipHeaders(payload));
            TokenWriter writer = new TokenWriter();

            int nameLength = reader.UShort();
            bool executeSql = nameLength == 0xFFFF
                ? reader.UShort() == 10
                : string.Compare(reader.Text(nameLength), "sp_executesql", true) == 0;
            reader.UShort();    // option flags

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            try
            {
                while (!reader.AtEnd)
                {
                    string name = reader.Text(reader.Byte());
                    reader.Byte();  // status flags
                    parameters.Add(new KeyValuePair<string, object>(name, reader.Value()));
                }
            }
            catch (NotSupportedException ex)
            {
                writer.Error(8009, 16, ex.Message);
                parameters = null;
            }

            long affected;
            if (parameters == null || !executeSql || parameters.Count == 0 || !(parameters[0].Value is string))
            {
                if (parameters != null)
                    writer.Error(2812, 16, "Only sp_executesql is supported.");
                writer.Done(0xFE, TokenWriter.DoneError, 0, 0);
            }
            else if (Execute(Translator.Translate((string)parameters[0].Value), parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), writer, 0xFF, out affected))
            {
                writer.Done(0xFF, affected >= 0 ? TokenWriter.DoneCount : 0, TokenWriter.CmdInsert, Math.Max(affected, 0));
                writer.Byte(0x79);  // RETURNSTATUS
                writer.Int(0);
                writer.Done(0xFE, 0, 0, 0);
            }
            else
            {
                writer.Done(0xFE, TokenWriter.DoneError, 0, 0);
            }
            Send(writer.ToArray());
        }

        /// <summary>
        /// Begin (5), commit (7) and rollback (8) map to MariaDB's own transaction statements.
        /// </summary>
        private void TransactionManager(byte[] payload)
        {
            int request = BitConverter.ToUInt16(payload, SkipHeaders(payload));
            TokenWriter writer = new TokenWriter();
            long affected;
            string sql = request == 5 ? "START TRANSACTION" : request == 7 ? "COMMIT" : request == 8 ? "ROLLBACK" : null;
            if (sql == null)
            {
                writer.Error(8009, 16, "Transaction request " + request + " is not supported.");
                writer.Done(0xFD, TokenWriter.DoneError, 0, 0);
            }
            else if (Execute(sql, null, writer, 0xFD, out affected))
            {
                if (request == 5)
                    writer.EnvChange(8, BitConverter.GetBytes(++transactionId), new byte[0]);
                else
                    writer.EnvChange(request == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(transactionId));
                writer.Done(0xFD, 0, 0, 0);
            }
            else
            {
                writer.Done(0xFD, TokenWriter.DoneError, 0, 0);
            }
            Send(writer.ToArray());
        }

        private static int SkipHeaders(byte[] payload)
        {
            int total = payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;
            return total >= 4 && total <= payload.Length ? total : 0;
        }

        /// <summary>
        /// Runs the translated SQL and writes each result set (DONE with MORE after each). False
        /// after a MariaDB error, which is written as an ERROR token.
        /// </summary>
        private bool Execute(string sql, List<KeyValuePair<string, object>> parameters, TokenWriter writer, int doneToken, out long affected)
        {
            affected = -1;
            try
            {
                using (MySqlCommand command = new MySqlCommand(sql, db))
                {
                    command.CommandTimeout = 0;
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                    }

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                                continue;

                            int count = reader.FieldCount;
                            string[] names = new string[count];
                            Type[] types = new Type[count];
                            int[] scales = new int[count];
                            for (int i = 0; i < count; i++)
                            {
                                names[i] = reader.GetName(i);
                                types[i] = reader.GetFieldType(i);
                            }
                            if (Array.IndexOf(types, typeof(decimal)) >= 0)
                            {
                                System.Data.DataTable schema = reader.GetSchemaTable();
                                for (int i = 0; i < count; i++)
                                    scales[i] = schema.Rows[i]["NumericScale"] is DBNull ? 0 : Convert.ToInt32(schema.Rows[i]["NumericScale"]);
                            }

                            writer.Columns(names, types, scales);
                            long rows = 0;
                            object[] values = new object[count];
                            while (reader.Read())
                            {
                                reader.GetValues(values);
                                writer.Row(values, types, scales);
                                rows++;
                            }
                            writer.Done(doneToken, TokenWriter.DoneMore | TokenWriter.DoneCount, TokenWriter.CmdSelect, rows);
                        }
                        while (reader.NextResult());

                        affected = reader.RecordsAffected;
                    }
                }
                return true;
            }
            catch (MySqlException ex)
            {
                int number, severity;
                MariaDb.MapError(ex, out number, out severity);
                writer.Error(number, severity, ex.Message);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Reads RPC parameter values by their TYPE_INFO.
        /// </summary>
        private class Reader
        {
            private readonly byte[] data;
            private int position;

            public Reader(byte[] data, int position)
            {
                this.data = data;
                this.position = position;
            }

            public bool AtEnd
            {
                get { return position >= data.Length; }
            }

            public int Byte()
            {
                return data[position++];
            }

            public int UShort()
            {
                position += 2;
                return BitConverter.ToUInt16(data, position - 2);
            }

            public byte[] Bytes(int length)
            {
                byte[] bytes = new byte[length];
                Array.Copy(data, position, bytes, 0, length);
                position += length;
                return bytes;
            }

            public string Text(int characters)
            {
                return Encoding.Unicode.GetString(Bytes(2 * characters));
            }

            /// <summary>
            /// Partially length-prefixed: 8-byte total (all ones = null), then chunks up to a 0 length.
            /// </summary>
            private byte[] Plp()
            {
                if (BitConverter.ToInt64(Bytes(8), 0) == -1)
                    return null;
                MemoryStream value = new MemoryStream();
                int chunk;
                while ((chunk = BitConverter.ToInt32(Bytes(4), 0)) > 0)
                    value.Write(Bytes(chunk), 0, chunk);
                return value.ToArray();
            }

            public object Value()
            {
                int type = Byte();
                switch (type)
                {
                    case 0xE7:  // nvarchar
                    case 0xA5:  // varbinary
                    {
                        int maxLength = UShort();
                        if (type == 0xE7)
                            Bytes(5);   // collation
                        byte[] bytes;
                        if (maxLength == 0xFFFF)
                        {
                            bytes = Plp();
                        }
                        else
                        {
                            int length = UShort();
                            bytes = length == 0xFFFF ? null : Bytes(length);
                        }
                        if (bytes == null)
                            return null;
                        return type == 0xE7 ? (object)Encoding.Unicode.GetString(bytes) : bytes;
                    }
                    case 0x2A:  // datetime2(scale)
                    {
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0)
                            return null;
                        byte[] bytes = Bytes(length);
                        long time = 0;
                        for (int i = length - 4; i >= 0; i--)
                            time = (time << 8) | bytes[i];
                        for (int i = scale; i < 7; i++)
                            time *= 10;
                        int days = bytes[length - 3] | (bytes[length - 2] << 8) | (bytes[length - 1] << 16);
                        return new DateTime(days * TimeSpan.TicksPerDay + time);
                    }
                    case 0x6A:  // decimal
                    case 0x6C:  // numeric
                    {
                        Byte();
                        Byte();     // precision
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0)
                            return null;
                        byte[] bytes = Bytes(length);
                        int[] parts = new int[3];
                        for (int i = 1; i < length && i <= 12; i++)
                            parts[(i - 1) / 4] |= bytes[i] << (8 * ((i - 1) % 4));
                        return new decimal(parts[0], parts[1], parts[2], bytes[0] == 0, (byte)scale);
                    }
                    case 0x26:  // intN
                    case 0x68:  // bitN
                    case 0x6D:  // floatN
                    case 0x24:  // uniqueidentifier
                    case 0x6F:  // datetimeN
                    {
                        Byte();     // max length
                        int length = Byte();
                        if (length == 0)
                            return null;
                        byte[] bytes = Bytes(length);
                        if (type == 0x68)
                            return bytes[0] != 0;
                        if (type == 0x24)
                            return new Guid(bytes);
                        if (type == 0x6D)
                            return length == 4 ? (object)BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
                        if (type == 0x6F)
                        {
                            DateTime day = new DateTime(1900, 1, 1);
                            if (length == 4)
                                return day.AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2));
                            return day.AddDays(BitConverter.ToInt32(bytes, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(bytes, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                        }
                        switch (length)
                        {
                            case 1: return bytes[0];
                            case 2: return BitConverter.ToInt16(bytes, 0);
                            case 4: return BitConverter.ToInt32(bytes, 0);
                            default: return BitConverter.ToInt64(bytes, 0);
                        }
                    }
                    default:
                        throw new NotSupportedException(string.Format("Parameter type 0x{0:X2} is not supported.", type));
                }
            }
        }
    }
}
