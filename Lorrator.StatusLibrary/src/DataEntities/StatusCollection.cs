using System;
using System.Collections.Generic;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// New results of one device, newest first.
	/// </summary>
	[Serializable]
	public class StatusCollection : DeviceID
	{
		/// <summary>
		/// The most results kept or passed on for one device.
		/// </summary>
		public const int MaxResults = 10;

		public List<StatusResult> Results { get; set; }

		public int TestInterval { get; set; }
	}
}
