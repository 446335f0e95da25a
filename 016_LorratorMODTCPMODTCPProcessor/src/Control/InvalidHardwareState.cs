/*
 * Entered when a device reports invalid software. On entry it drops the connection, reports the
 * device as Invalid, and then ignores everything for a minute. Returning itself from every event
 * keeps ConnectionControl from initialising it again, so retryTime counts down only through timer
 * ticks. After 60 seconds it asks for a new connection and returns FirstReadState, which sends a
 * full register read as soon as it is initialised.
 */
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Messages.Status;
using Lorrator.StatusLibrary.DataEntities;
using System;

using Lorrator.Library.DataEntities.Messages.MODBus;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class InvalidHardwareState : IStateProcessing
    {
        private int retryTime;
        private StateParams stateParams;

        public IStateProcessing Connected(bool success, string reason)
        {
            return this;
        }

        public IStateProcessing Disconnected(string reason)
        {
            return this;
        }

        public void Initialise(DateTime now, StateParams stateParams)
        {
            this.stateParams = stateParams;
            stateParams.ControlInterface.Disconnect(now);

            if (stateParams.StatusListener != null)
            {
                DeviceState device = new DeviceState()
                {
                    State = DeviceState.ConnectionState.Invalid,
                    HardwareAddress = stateParams.ConnectionInfo.HardwareAddress,
                    Address = stateParams.ConnectionInfo.Address,
                    Identifier = stateParams.Identifier,
                    Connection = DeviceProtocol.PrototcolToConnectionType(stateParams.ConnectionInfo.Protocol),
                    DeviceType = DeviceTypeHelper.TypeToString(stateParams.ConnectionInfo.DeviceType),
                };

                stateParams.StatusListener.Device(device);
            }

            retryTime = 60000;                      // 1 minute
        }

        public IStateProcessing ProcessTimer(DateTime now, int elapsedMilliseconds)
        {
            // Each tick subtracts its elapsed time, so with 1000 ms ticks the retry happens on the
            // sixtieth tick.
            retryTime -= elapsedMilliseconds;

            IStateProcessing newState;
            if(retryTime <= 0)
            {
                stateParams.ControlInterface.Connect();
                newState = new FirstReadState();
            }
            else
                newState = this;

            return newState;
        }

        public IStateProcessing Received(DateTime now, object received)
        {
            return this;
        }
    }
}
