using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// A change of a device's connection state.
	/// </summary>
	[Serializable]
	public class DeviceState : DeviceID
	{
		public enum ConnectionState
		{
			Connected,
			Disconnected,
			ConnectionClosed,
			Undefined,
			Invalid
		}

		public ConnectionState State { get; set; }

		public string DeviceType { get; set; }
	}
}
