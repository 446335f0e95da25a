/*
 * A state contract: each timer, connect, receive or disconnect event goes to the current state,
 * which returns the state that handles the next event.
 */
#region using

using System;

#endregion

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal interface IStateProcessing
    {
        void Initialise(DateTime now, StateParams stateParams);

        IStateProcessing ProcessTimer(DateTime now, int elapsedMilliseconds);

        IStateProcessing Connected(bool success, string reason);

        IStateProcessing Received(DateTime now, Object received);

        IStateProcessing Disconnected(string reason);
    }
}
