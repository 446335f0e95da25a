using Lorrator.BusProcessors;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.LP;

namespace UploadProcessor.MessageBusIF
{
    /// <summary>
    /// The upload service's place on the bus: it takes the bus test message; the upload service's
    /// own code is not in these sources.
    /// </summary>
    public class UploadMessageBusSolder : BusPackage
    {
        public UploadMessageBusSolder(UploadConfiguration configuration)
            : base(new BusPackageRouter("Upload"))
        {
        }
    }
}

namespace Lorrator.UploadDiscoveryProcessor.MessageBusIF
{
    /// <summary>
    /// The upload discovery service's place on the bus: it takes the bus test message; the
    /// service's own code is not in these sources.
    /// </summary>
    public class UploadDiscoveryMessageBusSolder : BusPackage
    {
        public UploadDiscoveryMessageBusSolder(UploadDiscoveryConfiguration configuration)
            : base(new BusPackageRouter("Upload Discovery"))
        {
        }
    }
}

namespace Lorrator.MODTCP.LPService.MessageBusIF
{
    /// <summary>
    /// The LP service's place on the bus: it takes the bus test message; the LP service's own
    /// code is not in these sources.
    /// </summary>
    public class LPServiceMessageBusSolder : BusPackage
    {
        public LPServiceMessageBusSolder(LPServiceConfiguration configuration)
            : base(new BusPackageRouter("LP Service"))
        {
        }
    }
}

namespace Lorrator.MODTCP.LPProcessor.MessageBusIF
{
    /// <summary>
    /// The LP processor's place on the bus: it takes the bus test message and the serial link's
    /// events (registers read, links made and lost), which it reports as debug events; the LP
    /// processor's own code is not in these sources.
    /// </summary>
    public class LPMessageBusSolder : BusPackage
    {
        public LPMessageBusSolder(DataServiceConfiguration configuration)
            : base(new LPMessageRouter())
        {
        }
    }

    internal class LPMessageRouter : BusPackageRouter
    {
        internal LPMessageRouter()
            : base("LP")
        {
        }

        internal void Visit(MODBusResponse payload)
        {
            EventListener.ProcessDebug(new EventDebugMessage { Text = "LP processor received registers" });
        }

        internal void Visit(MODTCPConnectedMessage payload)
        {
            EventListener.ProcessDebug(new EventDebugMessage { Text = "LP processor: device connected" });
        }

        internal void Visit(MODTCPDisconnectedMessage payload)
        {
            EventListener.ProcessDebug(new EventDebugMessage { Text = "LP processor: device disconnected" });
        }
    }
}
