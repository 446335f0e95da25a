// Stand-in for a particle-counting device: its MODBUS TCP, RTU over TCP and RTU serial links.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Accepts connections on 127.0.0.1 and serves each on its own thread, either MODBUS TCP (MBAP
    /// header, any unit) or RTU frames (unit 204 only).
    /// </summary>
    internal class TcpLink
    {
        private readonly Device device;
        private readonly bool rtu;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public TcpLink(Device device, int port, bool rtu)
        {
            this.device = device;
            this.rtu = rtu;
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
                    Stream stream = client.GetStream();
                    if (rtu)
                    {
                        Rtu.Serve(stream, device);
                    }
                    else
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
