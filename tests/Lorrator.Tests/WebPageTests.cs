/*
 * Tests the web processor end to end: each test builds a message bus with an event collector and
 * the web solder bound to a local prefix, confirms the processor answers a test message, then
 * sends HTTP requests and checks status and body. WithWeb starts the bus before the test body runs
 * and stops it afterwards, and Request turns error statuses into ordinary results.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.WebProcessor.MessageBusIF;
using Xunit;

namespace Lorrator.Tests
{
    public class WebPageTests
    {
        /// <summary>
        /// Starts the web processor on a prefix with a path, waits for its test answer and gives
        /// the status code and body of a request.
        /// </summary>
        private static void WithWeb(System.Action<MessageContextSwitch, string> use)
        {
            string prefix = string.Format("http://127.0.0.1:{0}/events/", TestPorts.Free());
            var events = new EventCollector();
            var bus = new MessageContextSwitch(new MessageBusRouter(), "WebTest");
            // Registering the collector under the event address is what lets WaitFor see the
            // processor's replies.
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(WebAddress.Identifier, new WebMessageBusSolder(new WebConfiguration { Prefixes = new List<string> { prefix } }));
            bus.Start();
            try
            {
                // The processor must echo this message before any request is sent; if WaitFor
                // returns false the assertion throws, use never runs, and the finally still stops
                // the bus.
                bus.RouteMessage(new GenericMessage { Destination = new WebAddress(), Payload = new TestMessage { Message = "I'm alive" } });
                Assert.True(events.WaitFor("Web processor received test message: I'm alive"));
                use(bus, prefix);
            }
            finally
            {
                bus.Stop();
            }
        }

        private static KeyValuePair<int, string> Request(string method, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Five seconds, so a hung listener fails the test instead of blocking it.
            request.Timeout = 5000;
            if (method == "POST")
            {
                request.ContentLength = 0;
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new KeyValuePair<int, string>((int)response.StatusCode, reader.ReadToEnd());
            }
        }

        [Fact]
        public void PageListsRoutedEventsEncoded()
        {
            WithWeb((bus, prefix) =>
            {
                // The angle brackets here and the ampersand below check that event text is
                // HTML-encoded on the page.
                bus.RouteMessage(new GenericMessage { Destination = new WebAddress(), Payload = new EventInfoMessage { Text = "started <b>" } });
                bus.RouteMessage(new GenericMessage { Destination = new WebAddress(), Payload = new EventErrorMessage { Text = "lost A & B" } });

                var page = Request("GET", prefix);
                Assert.Equal(200, page.Key);
                // The expected row markup includes four spaces between cells, so layout changes in
                // the page break this match.
                Assert.Contains("<td>Info</td>    <td>started &lt;b&gt;</td>", page.Value);
                Assert.Contains("<td>Error</td>    <td>lost A &amp; B</td>", page.Value);
            });
        }

        [Fact]
        public void OtherPathsAndMethodsAreAnswered()
        {
            WithWeb((bus, prefix) =>
            {
                Assert.Equal(404, Request("GET", prefix + "other").Key);
                Assert.Equal(405, Request("POST", prefix).Key);
            });
        }
    }
}
