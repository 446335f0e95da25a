/*
 * Wraps whatever the discovery handler received but could not recognise or read.
 */
namespace Lorrator.Library.DataEntities.Messages.Discovery
{
    public class NetworkDiscoveryInvalidRequestMessage
    {
        public object Received { get; set; }
    }
}
