/*
 * Owns one device connection's current state and builds the StateParams that every state shares,
 * registering itself as their control interface. Transport events (connect results, disconnects,
 * received data) and timer ticks go to the current state, and whatever state it returns is swapped
 * in through UpdateState. Requests the states make through IControlInterface (connect, disconnect,
 * send) are forwarded to the command listener along with this connection's ConnectionInfo.
 * Initialise must run first; until then there is no state, and events reach only the status
 * listener.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Helpers;
using Lorrator.StatusLibrary.DataEntities;
using System;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class ConnectionControl : IControlInterface
    {
        private IStateProcessing state;
        private IMODCommand commandListener;
        private string path;
        private byte unitID;

        public StateParams StateParams { get; private set; }

        /// <summary>
        /// readTimeout becomes the default timeout for SendWithReconnect. The request supplies
        /// addressing and device identity, and connectionParams supplies the listeners and database
        /// interface.
        /// </summary>
        public ConnectionControl(byte unitID, IMODCommand commandListener, ConnectionParams connectionParams, MODBusConnectRequest request, string path, int readTimeout)
        {
            this.unitID = unitID;
            StateParams = new StateParams()
            {
                ConnectionInfo = new Library.Hardware.ConnectionInfo()
                {
                    HardwareAddress = request.HardwareAddress,
                    Address = request.Address,
                    Protocol = request.Protocol,
                    DeviceID = request.DeviceID,
                    ReadTimeout = readTimeout,
                    DeviceType = request.DeviceType
                },
                ControlInterface = this,
                DatabaseInterface = connectionParams.DatabaseInterface,
                DeviceInfo = new DeviceInfo(request.DeviceID, request.SubstituteID),
                EventListener = connectionParams.EventListener,
                StatusListener = connectionParams.StatusListener
            };

            this.commandListener = commandListener;
            this.path = path;
        }

        /// <summary>
        /// With startInFirstReadState set, the first state sends a full register read straight away
        /// instead of connecting first.
        /// </summary>
        public void Initialise(DateTime now, bool startInFirstReadState)
        {
            if (startInFirstReadState)
                state = new FirstReadState();
            else
                state = new BootState();
            state.Initialise(now, StateParams);
        }

        /// <summary>
        /// A null result or the same instance keeps the current state without calling Initialise
        /// again, which is how InvalidHardwareState keeps its countdown running. A different state
        /// is initialised with the shared StateParams.
        /// </summary>
        private void UpdateState(DateTime now, IStateProcessing newState)
        {
            if (newState != null && newState != state)
            {
                state = newState;
                state.Initialise(now, StateParams);
            }
        }

        public void ProcessTimer(DateTime now, int elapsedMilliseconds)
        {
            // Ticks that arrive before Initialise are ignored.
            if(state != null)
                UpdateState(now, state.ProcessTimer(now, elapsedMilliseconds));
        }

        /// <summary>
        /// Reports Connected, or Disconnected when success is false, to listeners, and only after
        /// that passes the result to the state.
        /// </summary>
        public void Connect(DateTime now, bool success, string reason)
        {
            if (StateParams != null)
            {
                if (StateParams.StatusListener != null)
                {
                    DeviceState device = new DeviceState()
                    {
                        Identifier = null,
                        HardwareAddress = StateParams.ConnectionInfo.HardwareAddress,
                        Address = StateParams.ConnectionInfo.Address,
                        State = success ? DeviceState.ConnectionState.Connected : DeviceState.ConnectionState.Disconnected,
                        Connection = DeviceProtocol.PrototcolToConnectionType(StateParams.ConnectionInfo.Protocol),
                        DeviceType = DeviceTypeHelper.TypeToString(StateParams.ConnectionInfo.DeviceType),
                    };

                    StateParams.StatusListener.Device(device);
                }
            }

            if (state != null)
                UpdateState(now, state.Connected(success, reason));
        }

        /// <summary>
        /// As with Connect, the status listener hears of the disconnect before the state reacts to
        /// it.
        /// </summary>
        public void Disconnected(DateTime now, string reason)
        {
            if (StateParams != null)
            {
                if (StateParams.StatusListener != null)
                {
                    DeviceState device = new DeviceState()
                    {
                        Identifier = null,
                        HardwareAddress = StateParams.ConnectionInfo.HardwareAddress,
                        Address = StateParams.ConnectionInfo.Address,
                        State = DeviceState.ConnectionState.Disconnected,
                        Connection = DeviceProtocol.PrototcolToConnectionType(StateParams.ConnectionInfo.Protocol),
                        DeviceType = DeviceTypeHelper.TypeToString(StateParams.ConnectionInfo.DeviceType),
                    };

                    StateParams.StatusListener.Device(device);
                }
            }

            if (state != null)
                UpdateState(now, state.Disconnected(reason));
        }

        public void Received(DateTime now, object data)
        {
            if (state != null)
                UpdateState(now, state.Received(now, data));
        }

        /// <summary>
        /// States reach these explicit members through StateParams.ControlInterface; each does
        /// nothing when no command listener was given.
        /// </summary>
        void IControlInterface.Connect()
        {
            if (commandListener != null)
                commandListener.Connect(StateParams.ConnectionInfo, this);
        }
        
        void IControlInterface.Disconnect(DateTime now)
        {
            if (commandListener != null)
                commandListener.Disconnect(StateParams.ConnectionInfo);
        }

        void IControlInterface.Send(MODBusRequest data)
        {
            if (commandListener != null)
                commandListener.Send(StateParams.ConnectionInfo, data);
        }

        string IControlInterface.Device
        {
            // Formats as the address and the protocol joined by a colon.
            get { return string.Format("{0}:{1}", StateParams.ConnectionInfo.Address, StateParams.ConnectionInfo.Protocol); }
        }

    }
}
