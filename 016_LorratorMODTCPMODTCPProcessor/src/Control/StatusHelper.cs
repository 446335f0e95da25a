/*
 * Builds a DeviceStatus snapshot from the shared state parameters, the supplied counts and a
 * battery-failure flag. The device stores temperature and RH multiplied by 100, so 2150 becomes
 * 21.5.
 */
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    class StatusHelper
    {
        /// <summary>
        /// TestReadState passes true for batteryFailure when the device timestamp was invalid and
        /// replaced by the current time.
        /// </summary>
        internal static DeviceStatus CreateStatus(StateParams pars, int[] counts, bool batteryFailure)
        {
            var status = new DeviceStatus()
            {
                Identifier = pars.Identifier,
                Address = pars.ConnectionInfo.Address,
                Counts = counts,
                LastResultTime = pars.DeviceInfo.LastResultDateTimeProcessed,
                CountAlarm = pars.DeviceInfo.CountAlarm,
                WaterAlarm = pars.DeviceInfo.WaterAlarm,
                TemperatureAlarm = pars.DeviceInfo.TemperatureAlarm,
                Temperature = pars.DeviceInfo.Temperaturex100 / 100.0,
                RH = pars.DeviceInfo.RHx100 / 100.0,
                BatteryFailure = batteryFailure
            };
            return status;
        }
    }
}
