using System;

namespace Lorrator.StatusLibrary
{
	/// <summary>
	/// The alarm level of one piece of device hardware. HardwareType's numeric order is the index
	/// order of an alarm list (count, water, temperature, battery).
	/// </summary>
	[Serializable]
	public class HardwareAlarm
	{
		public enum HardwareType
		{
			DataLoggerCount = 0,
			DataLoggerWater = 1,
			DataLoggerTemperature = 2,
			Battery = 3
		}

		/// <summary>
		/// None is the default and means no alarm is raised.
		/// </summary>
		public enum AlarmType
		{
			None,
			Normal,
			Warning,
			Error,
			InvalidTimeStamp
		}

		public HardwareAlarm()
		{
		}

		public HardwareAlarm(HardwareType hardware, AlarmType alarm)
		{
			Hardware = hardware;
			Alarm = alarm;
		}

		public HardwareType Hardware { get; set; }

		public AlarmType Alarm { get; set; }
	}
}
