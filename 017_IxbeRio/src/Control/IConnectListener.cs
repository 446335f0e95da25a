/*
 * Declares a connection-state callback; MQTTImportThread turns it into a routed status message.
 */
#region Using Directives

using System;
#endregion 

namespace IxbeRio.Control
{
    #region IConnectListener Interface

    internal interface IConnectListener
    {
        #region Methods

        void Connected(Boolean connected);
        #endregion
    }

    #endregion
}
