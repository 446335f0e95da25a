using System;
using System.Collections.Generic;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// A device as sent to status clients; DisconnectedTime is null while it is connected.
	/// </summary>
	[Serializable]
	public class DeviceInformation
	{
		public FullDeviceInfo FullInfo { get; set; }

		public List<StatusResult> PreviousResults { get; set; }

		public DateTime? DisconnectedTime { get; set; }
	}
}
