/*
 * Declares a topic-subscription callback; MQTTImportThread implements it like
 * IClientSubscriberListener.
 */
#region Using Directives

using System;
#endregion 

namespace IxbeRio.Control
{
    #region ISubscriberListener Interface

    internal interface ISubscriberListener
    {
        #region Methods

        void Subscribe(String topic);
        #endregion
    }

    #endregion
}
