/*
 * Queued request for the status controller to connect to a discovered service endpoint.
 */
using System.Net;

namespace Lorrator.LPAStatus.StatusCommsProcessor.Messages
{
    class ConnectToStatusService
    {
        public IPEndPoint StatusService { get; set; }
    }
}
