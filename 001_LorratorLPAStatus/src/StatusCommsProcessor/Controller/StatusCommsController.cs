/*
 * Singleton that receives every event from StatusCommsThread on its message thread.
 * ProcessReceived picks a Received overload from the payload's runtime type: a connect request
 * goes back to the comms layer through CommsTalker, and status payloads update the data models.
 * Connected and Disconnected pass connection changes to the view's listener and, on loss, to the
 * discovery side. CreateInstance must run before Instance is used, and the three properties are
 * set by StatusCommsThread.ThreadStart.
 */
using System;
using ALRITRA.Library;
using ALRITRA.Library.MultiLingual;
using Lorrator.LPAStatus.StatusCommsProcessor.Messages;
using Lorrator.LPAStatus.StatusCommsProcessor.Interfaces;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;

namespace Lorrator.LPAStatus.StatusCommsProcessor.Controller
{
    class StatusCommsController
    {
        //must ensure the singleton is created via CreateInstance()
        internal static StatusCommsController Instance;

        //property to allow the status comms layer to be called
        internal IStatusCommsTalker CommsTalker { get; set; }

        /// <summary>
        /// Null when the view model does not implement IConnectionListener; every use checks for
        /// this.
        /// </summary>
        public IConnectionListener ConnectionListener { get; set; }

        /// <summary>
        /// Set from the service discovery data model's thread; told when comms to the service are
        /// lost.
        /// </summary>
        public IDiscoveryTalker DiscoveryTalker { get; set; }

        internal void Initialise()
        {
        }

        internal void Stop()
        {
        }

        internal void ProcessConnectionInfo(string msg)
        {
        }

        internal void ProcessConnectionWarning(string msg)
        {
        }

        internal void ProcessConnectionFailure(string msg)
        {
            //This may be due to connection, packet transmission failure or packet reception failure
        }

        internal void ProcessConnectionClosed()
        {
        }

        /// <summary>
        /// The listener sees Inactive and discovery is told the service was lost. Either step is
        /// skipped when its reference is null.
        /// </summary>
        internal void Disconnected()
        {
            // External Module
            if (ConnectionListener != null)
            {
                ConnectionListener.ConnectedToService(ServerConnectionState.Inactive);
            }

            if (DiscoveryTalker != null)
            {
                DiscoveryTalker.LostCommsToService();
            }
        }

        /// <summary>
        /// Called by StatusCommsThread whenever a status message leaves the socket Connected, so
        /// the data model may be cleared more than once per connection.
        /// </summary>
        internal void Connected()
        {
            // The view empties its device list on this news, so the data model forgets its
            // devices too and adds the ones the server sends again.
            Lorrator.LPAStatus.DataModel.DataModelLocator.ServiceStatusDataModel.Clear();

            // External Module
            if (ConnectionListener != null)
            {
                ConnectionListener.ConnectedToService(ServerConnectionState.Connected);
            }
        }

        #region Timers

        internal void ProcessTimer()
        {
        }

                  #endregion

        #region IReceived

        /// <summary>
        /// The dynamic cast makes overload choice happen at run time. Example: a DeviceInformation
        /// payload goes to Received(DeviceInformation), while a type with no matching overload
        /// lands in Received(object) and is dropped.
        /// </summary>
        internal void ProcessReceived(object payload)
        {
            Received((dynamic)payload);
        }

        private void Received(object payload)
        {
        }

        /// <summary>
        /// Comes from the action queue after discovery finds a server; CommsTalker.Connect replaces
        /// any existing socket.
        /// </summary>
        private void Received(ConnectToStatusService payload)
        {
            if (CommsTalker != null)
            {
                CommsTalker.Connect(payload.StatusService);
            }
        }

        /// <summary>
        /// Update errors are swallowed here and in the overloads below, so one bad payload does not
        /// stop the caller's drain loop.
        /// </summary>
        private void Received(DeviceInformation payload)
        {
            try
            {
                Lorrator.LPAStatus.DataModel.DataModelLocator.ServiceStatusDataModel.Update(payload);
            }
            catch (Exception)
            {
            }
        }

        private void Received(StatusCollection payload)
        {
            try
            {
                Lorrator.LPAStatus.DataModel.DataModelLocator.ServiceStatusDataModel.Update(payload, null);
            }
            catch
            {
            }
        }

        private void Received(MessageServiceStatus payload)
        {
            try
            {
                Lorrator.LPAStatus.DataModel.DataModelLocator.MessageServiceStatusDataModel.Update(payload);
            }
            catch
            {
            }
        }

        private void Received(MessageClientStatus payload)
        {
            try
            {
                Lorrator.LPAStatus.DataModel.DataModelLocator.MessageClientStatusDataModel.Update(payload);
            }
            catch
            {
            }
        }

        #endregion

        #region construction and destruction

        /// <summary>
        /// Only the first call creates the instance; later calls keep the existing one.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new StatusCommsController();
            }
        }

        #endregion
    }
}
