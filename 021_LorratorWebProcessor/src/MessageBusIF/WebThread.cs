/*
 * Runs the web interface's HTTP listener and its message handling. Start prepares the controller
 * and a message thread that drains a shared queue. ThreadStart, the thread's start delegate, opens
 * an HttpListener whose loop pushes each incoming request context onto that same queue. The drain
 * loop answers requests itself and routes other bus messages through WebMessageRouter, so both are
 * handled on the message thread. Stop cancels the listener, waits for its loop to end, then stops
 * the controller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ALRITRA.Library.Threading;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Factories;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.WebProcessor.Control;
using System.Collections.Generic;
using System.Linq;

namespace Lorrator.WebProcessor.MessageBusIF
{
    internal class WebThread
    {
        const int ThreadQueueID = 0;
        const int TimerID = 1;

        private IMessageContextSwitch messageSwitch;
        private MessageThread thread;
        /// <summary>
        /// Filled by Enqueue from the bus and by the listener loop from thread-pool continuations;
        /// only ThreadProcessMessage takes items out.
        /// </summary>
        private ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();
        private WebConfiguration configuration;
        private WebMessageRouter router;
        private bool stopping;
        private CancellationTokenSource cts;
        private Task task;

        internal WebThread(WebConfiguration configuration)
        {
            this.configuration = configuration;
            router = new WebMessageRouter();
        }

        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            messageSwitch = messageContextSwitch;
            // The controller gets its event listener before the message thread starts, because
            // StartListener reports a failed start through EventListener.
            WebController.Instance.Initialise(configuration);
            WebController.Instance.EventListener = EventFactory.Listener(messageContextSwitch);
            thread = new MessageThread("Web Interface");
            thread.StartDelegate = ThreadStart;
            thread.StopDelegate = ThreadStop;
            // The queue's data-available event drives ThreadProcessMessage on the message thread,
            // with ThreadQueueID passed as its id.
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, ThreadProcessMessage, 100);
            thread.Start();
        }

        private void ThreadProcessMessage(int id)
        {
            // Drains every queued item until Dequeue returns null, so one signal can cover several
            // messages.
            var item = actionQueue.Dequeue();
            while (item != null)
            {
                // Contexts queued by the listener loop are answered on this thread rather than
                // routed.
                if (item.Payload is HttpListenerContext) ProcessConnection(item.Payload as HttpListenerContext);
                else
                {
                    try
                    {
                        // Casting to dynamic defers overload resolution to runtime on the
                        // payload's real type. An EventErrorMessage reaches
                        // Visit(EventErrorMessage), while an unmatched type falls to
                        // Visit(object). Binder or handler exceptions are traced and the loop
                        // moves on to the next item.
                        dynamic payload = item.Payload;
                        router.Visit(payload);
                    }
                    catch (Exception e) { Trace.WriteLine("Web error routing message : " + e.Message); }
                }
                item = actionQueue.Dequeue();
            }

        }

        public void Enqueue(GenericMessage item)
        {
            actionQueue.Enqueue(item);
        }

        internal void Stop()
        {
            thread.Stop();
        }

        private void ThreadStart()
        {
            // Missing configuration or prefixes are filled in here, so the listener and the
            // root-path check in ProcessConnection always have at least one prefix.
            if(configuration == null)
            {
                // default the configuration
                configuration = new WebConfiguration();
            }
            if(configuration.Prefixes == null)
            {
                configuration.Prefixes = new List<string>();
            }
            if(configuration.Prefixes.Count == 0)
            {
                // The '+' host is HttpListener's wildcard, so this default listens on port 80 for
                // any host name, and its root path is '/'.
                configuration.Prefixes.Add("http://+:80/");
            }
            cts = new CancellationTokenSource();
            // StartListener runs synchronously up to its first await, so the listener is started
            // here on the message thread. The task is kept so that ThreadStop can wait for the
            // accept loop to finish.
            task = StartListener(cts.Token);
        }

        private async Task StartListener(CancellationToken token)
        {
            try
            {
                var listener = new HttpListener();
                // A prefix that HttpListener rejects, or a failure in Start, lands in the outer
                // catch and is reported as an error event instead of propagating.
                foreach(var p in configuration.Prefixes)
                {
                    listener.Prefixes.Add(p);
                }

                // Start our listening server
                listener.Start();

                // If we are cancelled, Abort our listening server
                token.Register(() => {
                    // Aborting makes the pending GetContextAsync throw, which lets the loop see
                    // the cancellation and exit, so ThreadStop's Wait can return.
                    listener.Abort();
                    return;
                });

                // Continously listen for connections while our cancellation token isn't cancelled
                while (!token.IsCancellationRequested)
                {
                    // A failed accept, including the one caused by Abort, is swallowed, and the
                    // loop re-checks the token.
                    try
                    {
                        // Wait for a new incoming client, AWAITING
                        var context = await listener.GetContextAsync().ConfigureAwait(false);

                        // Queued so the request is answered on the message thread, which owns the history
                        actionQueue.Enqueue(new GenericMessage { Payload = context });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                WebController.Instance.EventListener.ProcessError(new EventErrorMessage { Text = "Web interface failed to start: " + e.Message });
            }
        }


        private void ListenerCallback(IAsyncResult res)
        {
            if (!stopping)
            {
                try
                {
                    HttpListenerContext context = ((HttpListener)res.AsyncState).EndGetContext(res);
                    actionQueue.Enqueue(new GenericMessage { Payload = context });
                }
                catch (HttpListenerException) { }
                catch (Exception)
                {

                }
            }
        }

        private string GetResponse()
        {
            List<Tuple<DateTime, string, string>> history;
            history = WebController.Instance.History;
            StringBuilder result=new StringBuilder();
            // A fixed page head with table styling and three column headers; rows follow, one per
            // history entry, in list order.
            result.Append(
                "<HTML><style>table {  font-family: arial, sans-serif;  border-collapse: collapse;  width: 100%;}td, th {  border: 1px solid #dddddd;  text-align: left;  padding: 8px;}tr:nth-child(even) {  background-color: #dddddd;}</style></head><body><table>  <tr>    <th>Time (UTC)</th>    <th>Type</th>    <th>Description</th>  </tr>"
            );

            // Type and description are HTML-encoded. The time is written by AppendFormat in the
            // current culture's DateTime format.
            foreach(var e in history)
            {
                result.AppendFormat(
                    "  <tr>    <td>{0}</td>    <td>{1}</td>    <td>{2}</td>  </tr>",
                    e.Item1, WebUtility.HtmlEncode(e.Item2), WebUtility.HtmlEncode(e.Item3)
                );
            }
            result.Append(
                "</table></BODY></HTML>"
            );
            return result.ToString();
        }

        private void ProcessConnection(HttpListenerContext context)
        {
            // get the request and response
            HttpListenerRequest request = context.Request;
            {
                HttpListenerResponse response = context.Response;

                // construct the response based on the URL
                byte[] encoded;
                // Only GET is served; any other method, HEAD included, gets 405 with a plain-text
                // body.
                if (request.HttpMethod != "GET")
                {
                    response.StatusCode = 405;
                    encoded = System.Text.Encoding.UTF8.GetBytes("Method not allowed");
                }
                // The root is the path of a configured prefix (the part after the host).
                else if (configuration.Prefixes.Any(p => p.Substring(p.IndexOf('/', p.IndexOf("://") + 3)) == request.Url.AbsolutePath))
                {
                    // it's a request for the root of the site
                    string responseString = GetResponse();
                    encoded = System.Text.Encoding.UTF8.GetBytes(responseString);
                }
                else
                {
                    // invalid url
                    response.StatusCode = 404;
                    encoded = System.Text.Encoding.UTF8.GetBytes("Not found");
                }
                // The length is set before any body bytes are written. Closing the stream and then
                // the response completes the request.
                response.ContentLength64 = encoded.Length;
                Stream output = response.OutputStream;
                output.Write(encoded, 0, encoded.Length);
                output.Close();
                response.Close();
                response = null;
                request = null;
            }
        }
        private void ThreadStop()
        {
            // Order matters: Cancel aborts the listener, Wait blocks until the accept loop has
            // exited, and only then is the controller stopped. cts and task are null if
            // ThreadStart never ran.
            stopping = true;
            cts?.Cancel();
            task?.Wait();
            WebController.Instance.Stop();
        }
    }
}
