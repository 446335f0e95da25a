// Stand-in for a particle-counting device: its register map, test cycle, result log and clock.
using System;
using System.Collections.Generic;
using static Lorrator.Library.Hardware.HardwareLayout;

namespace DeviceStandIn
{
    /// <summary>
    /// What one link (a TCP connection or the serial port) remembers: where the log download is.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Log index of the next record to send, newest first; null means the newest.
        /// </summary>
        public int? Next;
        public int? LastStart;
        public ushort[] LastBlock;
    }

    /// <summary>
    /// The device behind every link, in the register layout of HardwareLayout. A test runs for
    /// Duration seconds; its result is then logged and shown in the registers, and the next test
    /// starts Interval seconds after the last one started, but not before a second after it ended.
    /// Settings take effect from the next test.
    /// </summary>
    public class Device
    {
        public const int RegisterCount = 123;
        /// <summary>
        /// Record layout of a logged test, as LogInfoUploadHelper reads it.
        /// </summary>
        private const int RecordWords = 36;
        /// <summary>
        /// A download block is a size word and 511 words: whole records only.
        /// </summary>
        private const int BlockRecords = 511 / RecordWords;
        private const ushort Model = 0x4C50;

        public ushort Firmware = 3020;
        public uint SerialNumber = 12345;
        public ushort Duration = 10;
        public uint Interval = 15;
        public int Logged = 3;
        public double ClockOffsetSeconds;

        private readonly object sync = new object();
        private readonly Random random = new Random();
        private readonly List<ushort[]> log = new List<ushort[]>();
        private readonly ushort[] reference = new ushort[TestReferenceWords];
        private ushort format;
        private ushort alarmMode;
        private double contamination = 2000;

        private uint testNumber;
        private bool testing;
        private DateTime testStart, testEnd, nextStart;
        private ushort testDuration;
        private int[] counts = new int[CountCount];
        private short temperature, rh;
        private ushort led, flow;
        private ushort resultFlags;
        private uint resultTimeStamp;

        /// <summary>
        /// Starts the cycle as if the device had been running for Logged tests, so its log holds
        /// their results and the next test starts now.
        /// </summary>
        public void PowerUp()
        {
            lock (sync)
            {
                SetReference("STAND-IN");
                DateTime now = DateTime.UtcNow;
                nextStart = now.AddSeconds(-Logged * Period());
                Update(now);
            }
        }

        /// <summary>
        /// Carries out one request PDU (function code first) and gives the reply PDU.
        /// </summary>
        public byte[] Handle(Session session, byte[] pdu)
        {
            lock (sync)
            {
                DateTime now = DateTime.UtcNow;
                Update(now);
                byte function = pdu[0];
                if ((function == 3 || function == 4) && pdu.Length >= 5)
                {
                    int start = Word(pdu, 1), quantity = Word(pdu, 3);
                    if (quantity == 512 && (start == 125 || start == 250))
                    {
                        return Reply(function, 0, Download(session, start));
                    }
                    if (quantity < 1 || quantity > 125 || start + quantity > RegisterCount)
                    {
                        return new byte[] { (byte)(function | 0x80), 2 };
                    }
                    ushort[] registers = Registers(now);
                    ushort[] values = new ushort[quantity];
                    Array.Copy(registers, start, values, 0, quantity);
                    return Reply(function, (byte)(quantity * 2), values);
                }
                if (function == 16 && pdu.Length >= 6)
                {
                    int start = Word(pdu, 1), quantity = Word(pdu, 3);
                    if (quantity < 1 || pdu.Length < 6 + (quantity * 2) || start + quantity > (int)RegisterOffset.LastWriteRegister + 1)
                    {
                        return new byte[] { 0x90, 2 };
                    }
                    byte error = Write(session, now, start, quantity, pdu);
                    if (error != 0)
                    {
                        return new byte[] { 0x90, error };
                    }
                    return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
                }
                return new byte[] { (byte)(function | 0x80), 1 };
            }
        }

        private double Period()
        {
            return Math.Max(Interval, Duration + 1);
        }

        private uint DeviceTime(DateTime utc)
        {
            return (uint)((utc.AddSeconds(ClockOffsetSeconds) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Runs the cycle up to now: ends the running test and starts the next when their times come.
        /// </summary>
        private void Update(DateTime now)
        {
            while (true)
            {
                if (testing && now >= testEnd)
                {
                    testing = false;
                    resultFlags = (ushort)(StatusFlags.ResultValid | StatusFlags.ResultNew | StatusFlags.ResultLog | StatusFlags.Complete);
                    resultTimeStamp = DeviceTime(testEnd);
                    log.Add(Record());
                }
                else if (!testing && now >= nextStart)
                {
                    testing = true;
                    testNumber++;
                    testDuration = Duration;
                    testStart = nextStart;
                    testEnd = testStart.AddSeconds(testDuration);
                    nextStart = testStart.AddSeconds(Period());
                    // The sample: the contamination level drifts from test to test, larger
                    // particles are rarer.
                    contamination *= 0.8 + (0.4 * random.NextDouble());
                    for (int c = 0; c < CountCount; c++)
                    {
                        counts[c] = (int)(contamination / (1 << c) * (0.9 + (0.2 * random.NextDouble())));
                    }
                    temperature = (short)(2300 + random.Next(-100, 100));
                    rh = (short)(4500 + random.Next(-300, 300));
                    led = (ushort)(1500 + random.Next(-20, 20));
                    flow = (ushort)(100 + random.Next(-2, 3));
                }
                else
                {
                    break;
                }
            }
        }

        private ushort[] Registers(DateTime now)
        {
            ushort[] r = new ushort[RegisterCount];
            r[0] = Model;
            r[(int)RegisterOffset.FirmwareVersion] = Firmware;
            Put(r, (int)RegisterOffset.SerialNumber, SerialNumber);
            Put(r, (int)RegisterOffset.TestNumber, testNumber);
            Array.Copy(reference, 0, r, (int)RegisterOffset.TestReference, TestReferenceWords);
            r[(int)RegisterOffset.TestDuration] = Duration;
            r[(int)RegisterOffset.Format] = format;
            Put(r, (int)RegisterOffset.TestInterval, Interval);
            Put(r, (int)RegisterOffset.CurrentDateTime, DeviceTime(now));
            r[(int)RegisterOffset.AlarmMode] = alarmMode;
            r[(int)RegisterOffset.StatusRegister] = (ushort)(testing ? Status.Testing : Status.Waiting);
            r[(int)RegisterOffset.StatusFlags] = testing ? (ushort)StatusFlags.Testing : resultFlags;
            r[(int)RegisterOffset.LEDLevel] = led;
            r[(int)RegisterOffset.Temperaturex100] = (ushort)temperature;
            r[(int)RegisterOffset.RHx100] = (ushort)rh;
            double done = testing ? (now - testStart).TotalSeconds / testDuration : 1;
            r[(int)RegisterOffset.TestCompletionx10] = (ushort)(done * 1000);
            r[(int)RegisterOffset.FlowIndication] = flow;
            for (int c = 0; c < CountCount; c++)
            {
                Put(r, (int)RegisterOffset.ParticleCounts + (c * 2), (uint)(counts[c] * done));
            }
            Put(r, (int)RegisterOffset.TestDateTime, resultTimeStamp);
            return r;
        }

        /// <summary>
        /// The finished test as a log record (see LogInfoUploadHelper for the layout).
        /// </summary>
        private ushort[] Record()
        {
            ushort[] record = new ushort[RecordWords];
            Put(record, 0, testNumber);
            Array.Copy(reference, 0, record, 2, TestReferenceWords);
            record[10] = testDuration;
            record[11] = (ushort)TestMode.CycleContinuous;
            record[12] = (ushort)Status.Waiting;
            record[13] = resultFlags;
            record[14] = led;
            record[15] = (ushort)temperature;
            record[16] = (ushort)rh;
            record[17] = flow;
            for (int c = 0; c < CountCount; c++)
            {
                Put(record, 18 + (c * 2), (uint)counts[c]);
            }
            Put(record, 34, resultTimeStamp);
            return record;
        }

        /// <summary>
        /// The next block of the log after the last one sent; a read at the same start again (a
        /// retry) gets the same block. Records that are not there read as erased (all 0xFFFF).
        /// </summary>
        private ushort[] Download(Session session, int start)
        {
            if (session.LastStart != start || session.LastBlock == null)
            {
                ushort[] block = new ushort[512];
                block[0] = RecordWords * 2;
                for (int w = 1; w < block.Length; w++)
                {
                    block[w] = 0xFFFF;
                }
                int index = session.Next ?? log.Count - 1;
                for (int k = 0; k < BlockRecords && index >= 0; k++, index--)
                {
                    Array.Copy(log[index], 0, block, 1 + (k * RecordWords), RecordWords);
                }
                session.Next = index;
                session.LastStart = start;
                session.LastBlock = block;
            }
            return session.LastBlock;
        }

        /// <summary>
        /// Applies an FC16 write; gives a MODBUS exception code (03 for a test duration of 0), or
        /// 0 when done. Registers that cannot be set are left as they are.
        /// </summary>
        private byte Write(Session session, DateTime now, int start, int quantity, byte[] pdu)
        {
            ushort[] r = Registers(now);
            for (int i = 0; i < quantity; i++)
            {
                r[start + i] = (ushort)Word(pdu, 6 + (i * 2));
            }
            bool InRange(RegisterOffset offset, int words) => start < (int)offset + words && start + quantity > (int)offset;

            if (InRange(RegisterOffset.TestDuration, 1) && r[(int)RegisterOffset.TestDuration] == 0)
            {
                return 3;
            }
            if (start == 0 && r[0] == (ushort)Command.SeekEndCmd)
            {
                session.Next = log.Count - 1;
                session.LastStart = null;
            }
            if (InRange(RegisterOffset.TestReference, TestReferenceWords))
            {
                Array.Copy(r, (int)RegisterOffset.TestReference, reference, 0, TestReferenceWords);
            }
            Duration = r[(int)RegisterOffset.TestDuration];
            format = r[(int)RegisterOffset.Format];
            Interval = Get(r, (int)RegisterOffset.TestInterval);
            alarmMode = r[(int)RegisterOffset.AlarmMode];
            if (InRange(RegisterOffset.CurrentDateTime, 2))
            {
                ClockOffsetSeconds += (double)Get(r, (int)RegisterOffset.CurrentDateTime) - DeviceTime(now);
            }
            return 0;
        }

        private void SetReference(string text)
        {
            for (int i = 0; i < TestReferenceWords; i++)
            {
                char high = 2 * i < text.Length ? text[2 * i] : '\0';
                char low = (2 * i) + 1 < text.Length ? text[(2 * i) + 1] : '\0';
                reference[i] = (ushort)((high << 8) | low);
            }
        }

        private static byte[] Reply(byte function, byte byteCount, ushort[] values)
        {
            byte[] reply = new byte[2 + (values.Length * 2)];
            reply[0] = function;
            reply[1] = byteCount;
            for (int i = 0; i < values.Length; i++)
            {
                reply[2 + (i * 2)] = (byte)(values[i] >> 8);
                reply[3 + (i * 2)] = (byte)values[i];
            }
            return reply;
        }

        private static int Word(byte[] data, int index)
        {
            return (data[index] << 8) | data[index + 1];
        }

        private static void Put(ushort[] words, int index, uint value)
        {
            words[index] = (ushort)(value >> 16);
            words[index + 1] = (ushort)value;
        }

        private static uint Get(ushort[] words, int index)
        {
            return ((uint)words[index] << 16) | words[index + 1];
        }
    }
}
