/*
 * Drives a MODBUS RTU device over a serial port through an RTUSerialComms object named by the
 * connection address. The constructor routes serial events into the given serial message queue.
 * Connect installs a fresh SerialRTUDataProtocolHandler before opening the port, so each
 * connection starts with empty framing state. Send and Disconnect report true whatever the port's
 * state.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Serial;
using Lorrator.MODTCP.MODTCPProcessor.Control;
using ALRITRA.Library.Threading;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class FullConnectionSerialWrapper : IFullConnectionInterface
	{
		RTUSerialComms serialComms;

		public NetworkDeviceInfo DeviceInfo { get; private set; }

		object IFullConnectionInterface.UserData
		{
			get { return serialComms.UserData; }
			set { serialComms.UserData = value; }
		}

		internal FullConnectionSerialWrapper(NetworkDeviceInfo deviceInfo, ThreadQueue<Library.Threading.Serial.SerialMessage> serialQueue)
		{
			DeviceInfo = deviceInfo;

			serialComms = new RTUSerialComms(deviceInfo.Connection.Address);
			serialComms.CallerIF = new Library.Threading.Serial.SerialAdapter(serialQueue);
		}

		bool IFullConnectionInterface.Disconnected
		{
			get
			{
				// Reports false, meaning not disconnected, when there is no serial object.
				if (serialComms == null)
				{
					return false;
				}
				return serialComms.CurrentState == SerialComms.ConnectionState.Disconnected;
			}
		}

		void IFullConnectionInterface.Close()
		{
			serialComms.Close();
		}

		void IFullConnectionInterface.Connect()
		{
			serialComms.ProtocolHandler = new SerialRTUDataProtocolHandler();
			serialComms.Connect();
		}

		bool IFullConnectionInterface.Disconnect()
		{
			// Do not know if it can fail
			serialComms.Disconnect();
			return true;
		}

		void IFullConnectionInterface.ShutDown()
		{
			// Suppress the serial port reopening
			serialComms.ShuttingDown = true;

			// The flag is set first so it is already in force while the port closes.
			serialComms.Disconnect();
		}

		bool IFullConnectionInterface.Send(MODBusRequest data)
		{
			// No state check here: the request is passed on even when the port is not open.
			serialComms.Send(data);
			return true;
		}
	}
}
