using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// The state of the message (MQTT) publishing service's link.
	/// </summary>
	[Serializable]
	public class MessageServiceStatus
	{
		public enum MessageConnectionState
		{
			NotConfigured,
			Disconnected,
			Connected
		}

		public MessageConnectionState State { get; set; }
	}
}
