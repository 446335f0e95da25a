/*
 * Sends device lists, result collections and service or client connection states to an endpoint;
 * StatusController passes null for updates that are not tied to one connection.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.StatusProcessor.MessageBusIF
{
    interface ICommsTalker
    {
        void Send(EndPoint connection, List<DeviceInformation> deviceList);

        void Send(EndPoint connection, StatusCollection results);

        void Send(EndPoint connection, MessageServiceStatus status);

        void Send(EndPoint connection, MessageClientStatus status);
    }
}
