/*
 * Checks shared building blocks on their own: MessageThread timers, event callbacks and Invoke,
 * object exchange over TCP sockets with a length-prefixed XML handler, a UDP server whose close
 * sends its queue, culture-independent SQL text formatting, and particle count to code conversion.
 * Each test builds its own objects and none uses the message bus. Most tests stop threads and
 * sockets in finally blocks.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ALRITRA.Library.Database.Access;
using ALRITRA.Library.Database.Sql;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Sockets.Connectionless;
using ALRITRA.Library.Threading;
using Lorrator.LPParticles;
using Xunit;

namespace Lorrator.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void MessageThreadRunsTimerAndQueueCallbacks()
        {
            var thread = new MessageThread("test");
            var queue = new ThreadQueue<string>("queue");
            var timerFired = new CountdownEvent(2);
            var received = new ManualResetEvent(false);
            string item = null;
            // The CountdownEvent needs two ticks, which shows the 50 ms timer repeats; the
            // CurrentCount check keeps Signal from throwing on ticks after the count reaches zero.
            thread.AddTimer(50, 1, id => { if (timerFired.CurrentCount > 0) timerFired.Signal(); });
            // Runs on the message thread when the queue's DataAvailableEvent is set and dequeues
            // the item there.
            thread.AddEventCallback(queue.DataAvailableEvent, 2, id => { item = queue.Dequeue(); received.Set(); });
            thread.Start();
            try
            {
                queue.Enqueue("hello");
                Assert.True(received.WaitOne(5000));
                Assert.Equal("hello", item);
                Assert.True(timerFired.Wait(5000), "timer fired repeatedly");
            }
            finally
            {
                thread.Stop();
            }
        }

        [Fact]
        public void MessageThreadRunsOnAfterATimerIsRemovedDuringAnInvoke()
        {
            var thread = new MessageThread("test");
            var inside = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            var later = new ManualResetEvent(false);
            var called = new ManualResetEvent(false);
            // A timer with ID 1 and a 60 s period is added only so it can be removed while the
            // message thread is inside Invoke.
            thread.AddTimer(60000, 1, id => { });
            // The callback resets later itself because a ManualResetEvent stays signalled until
            // reset.
            thread.AddEventCallback(later, 2, id => { later.Reset(); called.Set(); });
            thread.Start();
            try
            {
                // Invoke is called from a pool task, and its action blocks on release so the
                // message thread stays inside Invoke while RemoveTimer(1) runs from the test
                // thread. The event callback must still fire afterwards, showing the thread keeps
                // running after the change.
                Task invoke = Task.Run(() => thread.Invoke(new Action(() => { inside.Set(); release.WaitOne(5000); })));
                Assert.True(inside.WaitOne(5000));
                thread.RemoveTimer(1);
                release.Set();
                Assert.True(invoke.Wait(5000));
                later.Set();
                Assert.True(called.WaitOne(5000), "callbacks still run");
            }
            finally
            {
                thread.Stop();
            }
        }

        [Fact]
        public void InvokeWaitingWhenTheMessageThreadStopsGetsItsResult()
        {
            var thread = new MessageThread("test");
            var busy = new ManualResetEvent(false);
            var inside = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            // The callback holds the message thread until release is set, so the Invoke below is
            // queued but cannot run yet.
            thread.AddEventCallback(busy, 1, id => { busy.Reset(); inside.Set(); release.WaitOne(5000); });
            thread.Start();
            busy.Set();
            Assert.True(inside.WaitOne(5000));
            object result = null;
            // The caller thread blocks in Invoke; the spin waits until that thread is in the
            // WaitSleepJoin state, that is, blocked waiting.
            var caller = new Thread(() => result = thread.Invoke(new Func<int>(() => 5))) { IsBackground = true };
            caller.Start();
            Assert.True(SpinWait.SpinUntil(() => (caller.ThreadState & ThreadState.WaitSleepJoin) != 0, 5000));
            // StopEvent is read before Stop starts on another task, and the spin waits until it is
            // set, so Stop is under way while the Invoke is still queued. Releasing the callback
            // then lets the thread finish, and the queued Func must still run and hand back 5 to
            // the caller.
            ManualResetEvent stopEvent = thread.StopEvent;
            Task stop = Task.Run(() => thread.Stop());
            Assert.True(SpinWait.SpinUntil(() => stopEvent.WaitOne(0), 5000));
            release.Set();
            Assert.True(caller.Join(5000), "Invoke returned");
            Assert.Equal(5, result);
            Assert.True(stop.Wait(5000));
        }

        public class Sample
        {
            public string Text { get; set; }
            public int Number { get; set; }
        }

        /// <summary>
        /// Acts as the listener's callback and as each socket's callback, keeps the accepted server
        /// socket and signals each stage with its own event; the failure callbacks do nothing.
        /// </summary>
        private class Listener : IListenerSocketIF, IDataCallbackIF, ISocketIF
        {
            public ServerSocket Server;
            public readonly ManualResetEvent Accepted = new ManualResetEvent(false);
            public readonly ManualResetEvent Connected = new ManualResetEvent(false);
            public readonly ManualResetEvent Received = new ManualResetEvent(false);
            public object Data;

            public void AcceptFailed(string reason) { }
            /// <summary>
            /// The accepted socket gets this object as callback and the same length-prefixed XML
            /// handler as the client, with 5 on both sides, and is set Connected before Accepted is
            /// signalled, so the test can send on it once Accepted is set.
            /// </summary>
            public void NewServerSocket(ServerSocket serverSocket)
            {
                Server = serverSocket;
                serverSocket.CallerIF = this;
                serverSocket.DataProtocolHandler = new ASCIILengthPrefixXMLProtocolHandler(5);
                serverSocket.ChangeState(BaseSocket.ConnectionState.Connected);
                Accepted.Set();
            }
            public void DataReceived(BaseSocket socket, object receivedData, int receivedDataLength) { Data = receivedData; Received.Set(); }
            public void ReceiveFailed(BaseSocket socket, string reason) { }
            public void RemoteEndPointClosed(BaseSocket socket) { }
            public void SendFailed(BaseSocket socket, string reason) { }
            public void AddressResolutionFailed(BaseSocket socket, string reason) { }
            public void ConnectFailed(BaseSocket socket, string reason) { }
            public void ConnectComplete(BaseSocket socket) { socket.ChangeState(BaseSocket.ConnectionState.Connected); Connected.Set(); }
        }

        [Fact]
        public void ObjectTravelsBetweenClientAndServerSockets()
        {
            var server = new Listener();
            // The real port comes from TestPorts below and is set before listening starts, since
            // the client connects to that number.
            var listener = new ListenerSocket { Port = 0, IPAddressV4 = IPAddress.Loopback, CallerIF = server };
            var port = TestPorts.Free();
            listener.Port = port;
            listener.StartListeningV4();
            var client = new Listener();
            var socket = new TcpClientSocket("test") { CallerIF = client, DataProtocolHandler = new ASCIILengthPrefixXMLProtocolHandler(5) };
            try
            {
                socket.Connect("127.0.0.1", port);
                Assert.True(client.Connected.WaitOne(5000));
                Assert.True(server.Accepted.WaitOne(5000));
                // Text holds a '<' so the round trip checks XML escaping; the server receives the
                // XML as a string, which XmlHelper turns back into a Sample.
                socket.Send(new Sample { Text = "a<b", Number = 7 });
                Assert.True(server.Received.WaitOne(5000));
                var back = (Sample)ALRITRA.Library.Helpers.XmlHelper.FromString((string)server.Data, typeof(Sample));
                Assert.Equal("a<b", back.Text);
                Assert.Equal(7, back.Number);

                // The reply goes back over the accepted server socket; only that the client's
                // string contains "reply" is checked.
                server.Server.Send(new Sample { Text = "reply", Number = 8 });
                Assert.True(client.Received.WaitOne(5000));
                Assert.Contains("reply", (string)client.Data);
            }
            finally
            {
                socket.Close();
                listener.StopListeningV4();
            }
        }

        /// <summary>
        /// Sends each byte array to the given loopback port.
        /// </summary>
        private class ToPort : UdpProtocolHandler
        {
            public int Port;

            /// <summary>
            /// Wraps the send in a ConnectionLessInfo addressed to loopback at Port, keeping the
            /// caller's socketState inside it.
            /// </summary>
            public override void Send(object obj, IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
            {
                base.Send(obj, socket, callback, new ConnectionLessInfo { EndPoint = new IPEndPoint(IPAddress.Loopback, Port), SocketState = socketState });
            }
        }

        [Fact]
        public void UdpServerCloseWithATimeoutSendsWhatIsQueued()
        {
            // Binding port 0 lets the system pick a free port, which ToPort reads back from
            // LocalEndPoint; the 2 s receive timeout makes a missing datagram throw instead of
            // hanging.
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 2000;
                var server = new UdpServer("test") { DataProtocolHandler = new ToPort { Port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port } };
                server.Open(0);
                server.StartProcessing();
                // Fifty one-byte datagrams are queued and Close(true, 5000) is called at once; all
                // must then arrive in order, each byte equal to its index, so nothing queued is
                // dropped by the close.
                for (int i = 0; i < 50; i++)
                {
                    server.Send(new byte[] { (byte)i });
                }
                server.Close(true, 5000);

                IPEndPoint from = null;
                for (int i = 0; i < 50; i++)
                {
                    Assert.Equal(new byte[] { (byte)i }, receiver.Receive(ref from));
                }
            }
        }

        [Fact]
        public void SqlTextIsTheSameWhateverTheThreadCulture()
        {
            // de-DE writes decimals with a comma, and the culture is put back in finally; both
            // formatters must still give a point. AccessFormat also wraps a char in quotes and
            // doubles a quote inside it, so the quote char becomes four quote marks, and 0.1 + 0.2
            // shows doubles keep full round-trip precision.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("45.5, 2.5, 0.30000000000000004, ''''", AccessFormat.Format("{0}, {1}, {2}, {3}", 45.5, 2.5m, 0.1 + 0.2, '\''));
                Assert.Equal("2.5, 0.30000000000000004", SqlFormat.Format("{0}, {1}", 2.5m, 0.1 + 0.2));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CountsToCodesGivesEachStandardsCodes()
        {
            // Eight counts give eight codes for ISO 4406:1999. NAS 1638 and AS4059E table 2 leave
            // element 1 as NullValue (NAS also element 7) and put the highest of the other codes
            // in element 0. A three-element array gives null.
            int[] counts = { 1500, 600, 100, 40, 10, 3, 1, 0 };
            Assert.Equal(new[] { 11, 10, 7, 6, 4, 2, 0, 0 }, CountsToCodes.Convert(ParticleInfo.Format.ISO4406_1999, counts));

            int[] nas = CountsToCodes.Convert(ParticleInfo.Format.NAS1638, counts);
            Assert.Equal(CountsToCodes.NullValue, nas[1]);
            Assert.Equal(CountsToCodes.NullValue, nas[7]);
            Assert.Equal(nas[0], Math.Max(Math.Max(nas[2], nas[3]), Math.Max(Math.Max(nas[4], nas[5]), nas[6])));

            int[] as4059 = CountsToCodes.Convert(ParticleInfo.Format.AS4059ETable2, counts);
            Assert.Equal(CountsToCodes.NullValue, as4059[1]);
            Assert.Equal(as4059[0], Math.Max(Math.Max(Math.Max(as4059[2], as4059[3]), Math.Max(as4059[4], as4059[5])), Math.Max(as4059[6], as4059[7])));

            Assert.Null(CountsToCodes.Convert(ParticleInfo.Format.ISO4406_1999, new[] { 1, 2, 3 }));
        }
    }
}
