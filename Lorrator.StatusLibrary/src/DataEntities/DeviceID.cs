using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Identifies a device in a status message; the status server matches messages to devices by
	/// these fields.
	/// </summary>
	[Serializable]
	public class DeviceID
	{
		public enum ConnectionType
		{
			Serial,
			Network,
			MQTT
		}

		public string Identifier { get; set; }

		public string HardwareAddress { get; set; }

		public string Address { get; set; }

		public ConnectionType Connection { get; set; }
	}
}
