using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// The latest readings and alarms of a device. CreateNewDevice asks the status server to add
	/// the device when it does not know it yet.
	/// </summary>
	[Serializable]
	public class DeviceStatus : DeviceID
	{
		public bool CreateNewDevice { get; set; }

		public int? TestDuration { get; set; }

		public DateTime? LastResultTime { get; set; }

		public int[] Counts { get; set; }

		public HardwareAlarm.AlarmType CountAlarm { get; set; }

		public HardwareAlarm.AlarmType WaterAlarm { get; set; }

		public HardwareAlarm.AlarmType TemperatureAlarm { get; set; }

		public double Temperature { get; set; }

		public double RH { get; set; }

		public bool BatteryFailure { get; set; }
	}
}
