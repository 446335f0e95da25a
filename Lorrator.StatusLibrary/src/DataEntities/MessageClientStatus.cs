using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// The state of the message (MQTT) import client's link.
	/// </summary>
	[Serializable]
	public class MessageClientStatus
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
