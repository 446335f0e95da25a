// Stand-in for Microsoft SQL Server: one TDS 7.4 client connection, its requests run on MariaDB.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>
    /// Handles PRELOGIN, LOGIN7 (SQL or integrated NTLM login, any credentials accepted), SQL
    /// batches and attention.
    /// </summary>
    internal class TdsSession
    {
        private readonly TcpClient client;
        private NetworkStream stream;
        private int packetSize = 4096;
        private MySqlConnection db;
        private string database;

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
                        // Attention is acknowledged but cancels nothing, because a batch runs to
                        // its end on this thread before the next message is read; SQL Server stops
                        // the running request.
                        case 0x06: Send(w => w.Done(0xFD, TokenWriter.DoneAttention, 0, 0)); break;
                        // Any other message type ends the connection here, including RPC requests
                        // (type 3), which SQL Server answers.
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
                // Bytes 4 and 5 stay zero, where SQL Server puts the session's process id.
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
                if (Execute(Translator.Translate(text), writer, out affected))
                    writer.Done(0xFD, affected >= 0 ? TokenWriter.DoneCount : 0, TokenWriter.CmdInsert, Math.Max(affected, 0));
                else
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
        private bool Execute(string sql, TokenWriter writer, out long affected)
        {
            affected = -1;
            try
            {
                using (MySqlCommand command = new MySqlCommand(sql, db))
                {
                    command.CommandTimeout = 0;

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
                            writer.Done(0xFD, TokenWriter.DoneMore | TokenWriter.DoneCount, TokenWriter.CmdSelect, rows);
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
    }
}
