// Stand-in for a particle-counting device: its MODBUS TCP, RTU over TCP, simulator and RTU serial links.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ALRITRA.Library.Helpers;
using Lorrator.Library.DataEntities.Messages.MODBus;
using static Lorrator.Library.Hardware.HardwareLayout;

namespace DeviceStandIn
{
    /// <summary>
    /// Accepts connections on 127.0.0.1 and serves each on its own thread: MODBUS TCP (MBAP
    /// header, any unit), RTU frames (unit 204 only) or simulator frames.
    /// </summary>
    internal class TcpLink
    {
        private readonly Device device;
        private readonly Action<Stream, Device> serve;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public TcpLink(Device device, int port, Action<Stream, Device> serve)
        {
            this.device = device;
            this.serve = serve;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    serve(client.GetStream(), device);
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
            lock (clients)
            {
                clients.Remove(client);
            }
        }

        /// <summary>
        /// MODBUS TCP: the MBAP header, then the PDU; the answer keeps the transaction and unit.
        /// </summary>
        public static void Mbap(Stream stream, Device device)
        {
            Session session = new Session();
            byte[] header;
            while ((header = Rtu.Read(stream, 7)) != null)
            {
                byte[] pdu = Rtu.Read(stream, ((header[4] << 8) | header[5]) - 1);
                byte[] reply = device.Handle(session, pdu);
                byte[] frame = new byte[7 + reply.Length];
                Array.Copy(header, frame, 4);
                frame[4] = (byte)((reply.Length + 1) >> 8);
                frame[5] = (byte)(reply.Length + 1);
                frame[6] = header[6];
                Array.Copy(reply, 0, frame, 7, reply.Length);
                stream.Write(frame, 0, frame.Length);
            }
        }
    }

    /// <summary>
    /// The simulator link, framed as SimulatorProtocolHandler frames it: the body's length as 5
    /// digits, then the type name's length as 4 digits, the type name and the object as XML. A
    /// MODBusRequest is carried out as the PDU it stands for and answered with a MODBusResponse.
    /// </summary>
    internal static class Simulator
    {
        public static void Serve(Stream stream, Device device)
        {
            Session session = new Session();
            byte[] header;
            while ((header = Rtu.Read(stream, 5)) != null)
            {
                byte[] body = Rtu.Read(stream, int.Parse(Encoding.ASCII.GetString(header)));
                if (body == null)
                {
                    break;
                }
                string text = Encoding.UTF8.GetString(body);
                MODBusRequest request = (MODBusRequest)XmlHelper.FromString(text.Substring(4 + int.Parse(text.Substring(0, 4))), typeof(MODBusRequest));
                MODBusResponse response = Response(request, device.Handle(session, Pdu(request)));
                string type = typeof(MODBusResponse).FullName;
                byte[] answer = Encoding.UTF8.GetBytes(string.Format("{0:D4}{1}{2}", type.Length, type, XmlHelper.ToString(response)));
                byte[] frame = Encoding.ASCII.GetBytes(answer.Length.ToString("D5"));
                stream.Write(frame, 0, frame.Length);
                stream.Write(answer, 0, answer.Length);
            }
        }

        /// <summary>
        /// Reads use the function code of their Type (1-4), register writes FC16; coil writes are
        /// FC15, which the device does not take.
        /// </summary>
        private static byte[] Pdu(MODBusRequest request)
        {
            List<ushort> values = request.Values ?? new List<ushort>();
            int quantity = request.Read ? request.Quantity : values.Count;
            byte[] pdu = new byte[request.Read ? 5 : 6 + (values.Count * 2)];
            pdu[0] = (byte)(request.Read ? (int)request.Type + 1 : request.Type == Function.Registers ? 16 : 15);
            pdu[1] = (byte)(request.Start >> 8);
            pdu[2] = (byte)request.Start;
            pdu[3] = (byte)(quantity >> 8);
            pdu[4] = (byte)quantity;
            if (!request.Read)
            {
                pdu[5] = (byte)(values.Count * 2);
                for (int i = 0; i < values.Count; i++)
                {
                    pdu[6 + (i * 2)] = (byte)(values[i] >> 8);
                    pdu[7 + (i * 2)] = (byte)values[i];
                }
            }
            return pdu;
        }

        /// <summary>
        /// A download block (byte count 0) gives its record size in words as DownloadStructureSize
        /// and the words after the size word as Values.
        /// </summary>
        private static MODBusResponse Response(MODBusRequest request, byte[] reply)
        {
            MODBusResponse response = new MODBusResponse { TransactionID = request.TransactionID, UnitID = request.UnitID };
            if ((reply[0] & 0x80) != 0)
            {
                response.Error = reply[1];
                return response;
            }
            response.Read = reply[0] <= 4;
            response.Type = response.Read ? (Function)(reply[0] - 1) : Function.Registers;
            if (response.Read)
            {
                int first = reply[1] == 0 ? 4 : 2;
                if (reply[1] == 0)
                {
                    response.DownloadStructureSize = ((reply[2] << 8) | reply[3]) / 2;
                }
                response.Values = new List<ushort>();
                for (int i = first; i + 1 < reply.Length; i += 2)
                {
                    response.Values.Add((ushort)((reply[i] << 8) | reply[i + 1]));
                }
            }
            return response;
        }
    }

    /// <summary>
    /// One end of a serial line (a socat pty pair here) at 115200 baud, 8 data bits, even parity.
    /// </summary>
    internal class SerialLink
    {
        private readonly SerialPort port;

        public SerialLink(Device device, string name)
        {
            port = new SerialPort(name, 115200, Parity.Even, 8, StopBits.One);
            port.Open();
            new Thread(() =>
            {
                try
                {
                    Rtu.Serve(port.BaseStream, device);
                }
                catch (Exception)
                {
                    // The port was closed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            port.Close();
        }
    }

    /// <summary>
    /// RTU framing: unit, PDU, CRC-16 (low byte first).
    /// </summary>
    internal static class Rtu
    {
        public const byte Unit = 204;

        /// <summary>
        /// Answers the frames for this unit with a good CRC until the stream ends; others get no
        /// answer, as on a shared line.
        /// </summary>
        public static void Serve(Stream stream, Device device)
        {
            Session session = new Session();
            byte[] head;
            while ((head = Read(stream, 2)) != null)
            {
                // Requests with a byte count (FC15/16) carry it after start and quantity; the
                // others are start and quantity (or value) only.
                byte[] rest = Read(stream, 5);
                if (rest == null)
                {
                    break;
                }
                int more = (head[1] == 15 || head[1] == 16) ? rest[4] + 2 : 1;
                byte[] tail = Read(stream, more);
                if (tail == null)
                {
                    break;
                }
                byte[] frame = new byte[2 + 5 + more];
                head.CopyTo(frame, 0);
                rest.CopyTo(frame, 2);
                tail.CopyTo(frame, 7);
                if (frame[0] != Unit || Crc(frame, frame.Length - 2) != (frame[frame.Length - 2] | (frame[frame.Length - 1] << 8)))
                {
                    continue;
                }
                byte[] pdu = new byte[frame.Length - 3];
                Array.Copy(frame, 1, pdu, 0, pdu.Length);
                byte[] reply = device.Handle(session, pdu);
                byte[] answer = new byte[reply.Length + 3];
                answer[0] = Unit;
                reply.CopyTo(answer, 1);
                ushort crc = Crc(answer, answer.Length - 2);
                answer[answer.Length - 2] = (byte)crc;
                answer[answer.Length - 1] = (byte)(crc >> 8);
                stream.Write(answer, 0, answer.Length);
            }
        }

        /// <summary>
        /// Exactly count bytes, or null when the stream ends first.
        /// </summary>
        public static byte[] Read(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(data, done, count - done);
                if (n <= 0)
                {
                    return null;
                }
                done += n;
            }
            return data;
        }

        private static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
