/*
 * Holds the MQTT comms thread, built from the configuration that DataModelLocator loaded at
 * start-up.
 */
using Lorrator.LPAStatus.MQTTCommsProcessor;

namespace Lorrator.LPAStatus.DataModel
{
	public class MQTTStatusDataModel
	{
		public MQTTCommsThread MQTTCommsThread { get; }

		internal MQTTStatusDataModel(MQTTStatusClientConfiguration configuration)
		{
			MQTTCommsThread = new MQTTCommsThread(configuration);
		}
	}
}
