/*
 * Plugs the MQTT processor into the message bus: construction builds the worker thread from the
 * configuration, Start hands it the bus switch, incoming bus messages are queued to it, and Stop
 * stops it.
 */
#region Included Namespaces

using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;

#endregion

namespace Lorrator.MQTTProcessor.MessageBusIF
{
    public class MQTTMessageBusSolder : IMessagePackage
    {
        #region Constructor

        public MQTTMessageBusSolder(MODTCPLibrary.DataEntites.Configuration.MQTTConfiguration configuration)
        {
            thread = new MQTTThread(configuration);
        }

        #endregion

        #region Exposed Methods

        public int StopPriority
        {
            get { return int.MaxValue; }
        }

        /// <summary>
        /// Only queues the message; routing happens later on the MQTT thread.
        /// </summary>
        public void ProcessMessage(GenericMessage message)
        {
            thread.Enqueue(message);
        }

        public void Start(IMessageContextSwitch messageContextSwitch)
        {
            thread.Start(messageContextSwitch);
        }

        public void Stop()
        {
            thread.Stop();
        }

        #endregion

        #region Fields

        private MQTTThread thread;

        #endregion
    }
}
