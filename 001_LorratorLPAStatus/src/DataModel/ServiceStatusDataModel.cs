/*
 * Keeps the list of known devices behind the status view and mirrors each change to the status
 * view model as an add, an update or an ID-received call. A device is stored by address until it
 * reports an ID, then by that ID. The connection state moves from Disconnected to Discovered, or
 * to Connected from any state; going Disconnected keeps the devices but shows each at 0% with one
 * disconnect time. The StatusCommsThread exists only when built for discovery mode.
 */
using Lorrator.LPAStatus.StatusCommsProcessor;
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary.DataEntities;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Lorrator.LPAStatus.DataModel
{
    public class ServiceStatusDataModel
	{
		internal enum ConnectionState
		{
			Disconnected,
			Discovered,
			Connected
		}

		internal ConnectionState Connection { get; private set; } = ConnectionState.Disconnected;

        public StatusCommsThread StatusCommsThread { get; }

		/// <summary>
		/// Keyed by FullInfo.ID when known, else by FullInfo.Address.
		/// </summary>
		private Dictionary<string, DeviceInformation> allDevices = new Dictionary<string, DeviceInformation>();

        internal ServiceStatusDataModel(bool startThread)
		{
			if (startThread)
			{
				StatusCommsThread = new StatusCommsThread();
			}
		}

		/// <summary>
		/// Only moves on from Disconnected, so a Connected model is not set back to Discovered.
		/// </summary>
		internal void Discovered()
		{
			if (Connection == ConnectionState.Disconnected)
			{
				Connection = ConnectionState.Discovered;
			}
		}

		internal void Connected()
		{
			if (this.Connection != ConnectionState.Connected)
			{
				this.Connection = ConnectionState.Connected;
			}
		}

		internal void Disconnected()
		{
			// We are now disconnected
			this.Connection = ConnectionState.Disconnected;

			// Devices stay stored; the 0% and disconnect time are applied only when a status view
			// model exists, otherwise nothing is marked.
			StatusViewModel model = RetrieveViewModel.GetStatusViewModel();

			if (model != null)
			{
				DateTime utcNow = DateTime.UtcNow;

				foreach (KeyValuePair<string, DeviceInformation> device in allDevices)
				{
					DeviceInformation info = device.Value;

					info.FullInfo.PercentageComplete = 0;
					info.DisconnectedTime = utcNow;

					model.UpdateDevice(info);
				}
			}
		}

		/// <summary>
		/// Forgets every device. Called on the comms thread when a link is made, just before the
		/// view is told and empties its list.
		/// </summary>
		internal void Clear()
		{
			allDevices.Clear();
		}

		private static TimeSpan percentageDelta = new TimeSpan(0, 0, 1);

		internal void Update(DeviceInformation status)
		{
			// With no ID the device is keyed by address; a repeat report updates the view but the
			// stored entry stays the first one received.
			if (status.FullInfo.ID == null)
			{
				if (!this.allDevices.TryGetValue(status.FullInfo.Address, out var oldstatus))
				{
					this.allDevices[status.FullInfo.Address] = oldstatus = status;

					RetrieveViewModel.GetStatusViewModel()?.AddDevice(status);
				}
				else
				{
					RetrieveViewModel.GetStatusViewModel()?.UpdateDevice(status);
				}
			}
			else
			{
				// Address must be non-null here too. A device whose Address is its ID (MQTT devices)
				// is already keyed by its ID, so it is updated below.
				if (status.FullInfo.Address != status.FullInfo.ID && this.allDevices.TryGetValue(status.FullInfo.Address, out var oldstatus))
				{
					// For example, a device stored under address A that now reports ID 42 is moved
					// to key 42, and the view hears DevicesIDReceived instead of AddDevice.
					allDevices.Remove(status.FullInfo.Address);

					this.allDevices[status.FullInfo.ID] = oldstatus = status;

					RetrieveViewModel.GetStatusViewModel()?.DevicesIDReceived(oldstatus);
				}
				else
				{
					if (!this.allDevices.TryGetValue(status.FullInfo.ID, out oldstatus))
					{
						this.allDevices[status.FullInfo.ID] = oldstatus = status;

						RetrieveViewModel.GetStatusViewModel()?.AddDevice(status);
					}
					else
					{
						RetrieveViewModel.GetStatusViewModel()?.UpdateDevice(status);
					}
				}


			}
		}

		internal void Update(StatusCollection statusCollection, string identifier = null)
		{
			// Results reach the view only for a device already stored under the collection's
			// Identifier; otherwise, given an identifier, a bare record is registered and the
			// lookup retried, which finds it only when both names match, as both MQTT parsers
			// ensure.
			if (this.allDevices.TryGetValue(statusCollection.Identifier , out DeviceInformation oldStatus))
			{
				RetrieveViewModel.GetStatusViewModel()?.UpdateDevice(statusCollection);
			}
			else if (!string.IsNullOrEmpty(identifier))
			{
				DeviceInformation deviceInformation = new DeviceInformation()
				{
					FullInfo = new FullDeviceInfo() { ID = identifier, Address = statusCollection.Address, HardwareAddress = statusCollection.HardwareAddress },
					PreviousResults = new List<StatusResult>(),
				};

				this.Update(deviceInformation);

				if (this.allDevices.TryGetValue(statusCollection.Identifier, out oldStatus))
				{
					RetrieveViewModel.GetStatusViewModel()?.UpdateDevice(statusCollection);
				}
			}
		}
	}

	class StatusInformation
	{
		public DeviceInformation DeviceInfo { get; set; }

		public DateTime? PercentageUpdateTime { get; set; } = null;
	}
}
