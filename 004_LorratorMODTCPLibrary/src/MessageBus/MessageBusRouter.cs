/*
 * Delivers a GenericMessage to a bus endpoint chosen by the type of its destination address, with
 * one Visit overload per known address type. Each typed overload looks up the endpoint with
 * Package.BusSolder using that type's static Identifier and hands the message to
 * SendToDestination. An address with no matching overload falls to the Address overload, which
 * traces the type name and does not deliver the message.
 */
using System.Diagnostics;

using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.MessageBus
{
    public class MessageBusRouter : BusRouter
    {
        /// <summary>
        /// Catch-all overload, reached when no more specific overload fits; an address type added
        /// without its own Visit here has its messages traced and dropped.
        /// </summary>
        public void Visit(Address address, GenericMessage message)
        {
            Trace.WriteLine("Message Bus Router with unknown address: " + address.GetType().Name);
        }

        /// <summary>
        /// Looks up by the static Identifier rather than by the address instance, so every
        /// MODTCPAddress resolves to the same endpoint; each overload below follows this same
        /// pattern.
        /// </summary>
        public void Visit(MODTCPAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(MODTCPAddress.Identifier), message);
        }

        public void Visit(LPAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(LPAddress.Identifier), message);
        }

        public void Visit(LPServiceAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(LPServiceAddress.Identifier), message);
        }

        public void Visit(HardwareDiscoveryAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(HardwareDiscoveryAddress.Identifier), message);
        }

        public void Visit(EvtAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(EvtAddress.Identifier), message);
        }

        public void Visit(UploadAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(UploadAddress.Identifier), message);
        }

        public void Visit(NetworkDiscoveryAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(NetworkDiscoveryAddress.Identifier), message);
        }

        public void Visit(UploadDiscoveryAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(UploadDiscoveryAddress.Identifier), message);
        }

        public void Visit(DatabaseAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(DatabaseAddress.Identifier), message);
        }

        public void Visit(LiveUpdateAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(LiveUpdateAddress.Identifier), message);
        }

        public void Visit(StatusAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(StatusAddress.Identifier), message);
        }
        public void Visit(MQTTAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(MQTTAddress.Identifier), message);
        }
        public void Visit(MQTTImportAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(MQTTImportAddress.Identifier), message);
        }
            
        public void Visit(WebAddress address, GenericMessage message)
        {
            SendToDestination(Package.BusSolder(WebAddress.Identifier), message);
        }

        /// <summary>
        /// When the lookup returns null the message is discarded with no trace output, unlike the
        /// unknown-address case above.
        /// </summary>
        internal void SendToDestination(IMessagePackage destination, GenericMessage message)
        {
            if (destination != null)
            {
                destination.ProcessMessage(message);
            }
        }
    }
}
