/*
 * Declares a callback for asking that a topic be subscribed; MQTTImportThread implements it.
 */
#region Using Directives

using System;
#endregion 

namespace IxbeRio.Control
{
    #region IClientSubscriberListener Interface

    internal interface IClientSubscriberListener
    {
        #region Methods

        void Subscribe(String topic);
        #endregion
    }

    #endregion
}
