/*
 * First polling state after connecting. It reads every register straight away and announces the
 * device and its test duration to the status listener after each read. Once the hardware serial
 * number is known, it hands over to ReadResultsState to download all results.
 */
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Messages.Status;
using Lorrator.StatusLibrary.DataEntities;
using System;
using System.Linq;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class FirstReadState : ReadNormalState
    {
        protected override void Configure(DateTime now)
        {
            // The base call must come first because it builds the read request that
            // SendRegisterRequest sends.
            base.Configure(now);
            SendRegisterRequest();      // No need to check for changed registers - it's the first read and we want to know everything
        }

        protected override void PreProcessResponse(MODBusResponse payload)
        {
            if (StateParams.StatusListener != null)
            {
                DeviceAddress device = new DeviceAddress()
                {
                    Identifier = StateParams.Identifier,
                    HardwareAddress = StateParams.ConnectionInfo.HardwareAddress,
                    Address = StateParams.ConnectionInfo.Address,
                    TestDuration = StateParams.DeviceInfo.TestDuration,
                    DeviceType = DeviceTypeHelper.TypeToString(StateParams.ConnectionInfo.DeviceType)
                };

                StateParams.StatusListener.Device(device);
            }
        }

        protected override IStateProcessing ProcessedResponse(DateTime now)
        {
            IStateProcessing newState = null;
            // Until a serial number has been read, the state stays put and keeps polling through
            // ReadNormalState.
            if (StateParams.DeviceInfo.HardwareSerialNumber.HasValue)
                newState = new ReadResultsState(ReadResultsState.DownloadType.All);
            return newState;
        }
    }
}
