using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Announces a device and its test duration to the status server.
	/// </summary>
	[Serializable]
	public class DeviceAddress : DeviceID
	{
		public int TestDuration { get; set; }

		public string DeviceType { get; set; }

		public DateTime? DisconnectedTime { get; set; }
	}
}
