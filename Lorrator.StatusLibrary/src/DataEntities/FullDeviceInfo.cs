/*
 * Holds a device's identity, connection state, test progress, latest counts, alarms and sensor
 * readings as one serializable record, which DeviceInformation carries to status clients.
 */
using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Everything the status server knows about one device.
	/// </summary>
	[Serializable]
	public class FullDeviceInfo
	{
		public string ID { get; set; }

		public string HardwareAddress { get; set; }

		public string Address { get; set; }

		public int TestDuration { get; set; }

		public string DeviceType { get; set; }

		/// <summary>
		/// The default value is Connected, because it is the enum's first member.
		/// </summary>
		public DeviceState.ConnectionState State { get; set; }

		public double PercentageComplete { get; set; }

		public DateTime? LastResultTime { get; set; }

		public int[] Counts { get; set; }

		/// <summary>
		/// Each alarm defaults to None, which means no alarm is raised.
		/// </summary>
		public HardwareAlarm.AlarmType ContaminationAlarm { get; set; }

		public HardwareAlarm.AlarmType WatertAlarm { get; set; }

		public HardwareAlarm.AlarmType TemperatureAlarm { get; set; }

		public double Temperature { get; set; }

		public double RH { get; set; }

		public bool BatteryFailure { get; set; }
	}
}
