/*
 * Declares one callback that hands on a device's newly read results, with its addresses, serial
 * number, connection type, test interval and an all-results flag.
 */
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.StatusLibrary.DataEntities;
using System.Collections.Generic;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    interface IDatabaseInterface
    {
        void ReceivedNewResults(string hardwareAddress, string address, uint serialNumber, DeviceID.ConnectionType connection,
                            int currentTestInterval, List<LogInfoUpload> newResults, bool allResults);
    }
}
