/*
 * Holds one device test result as a serializable record; RH and Temperature are nullable, so a
 * result can lack those readings.
 */
using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// One test result of a device.
	/// </summary>
	[Serializable]
	public class StatusResult
	{
		public int TestNumber { get; set; }

		public DateTime TestDateTime { get; set; }

		public int[] Count { get; set; }

		public double? RH { get; set; }

		public double? Temperature { get; set; }

		public string GroupByAssociatedInformation { get; set; }

		public int Type { get; set; }
	}
}
