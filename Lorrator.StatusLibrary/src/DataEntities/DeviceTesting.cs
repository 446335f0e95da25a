using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Progress of the test running on a device; NaN means the progress is unknown.
	/// </summary>
	[Serializable]
	public class DeviceTesting : DeviceID
	{
		public double PercentageComplete { get; set; }
	}
}
