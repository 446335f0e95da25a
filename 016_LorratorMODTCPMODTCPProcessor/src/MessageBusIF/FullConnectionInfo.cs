/*
 * Wraps a device connection behind one interface, so callers can connect, send MODBUS requests,
 * disconnect and close without knowing whether the link is TCP or serial. The constructor overload
 * is chosen by the queue's message type, and that choice decides the transport. A socket message
 * queue builds the network wrapper and a serial message queue builds the serial wrapper. Every
 * other member forwards straight to that wrapper.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Hardware;
using Lorrator.Library.Serial;
using Lorrator.Library.Threading.Serial;
using Lorrator.MODTCP.MODTCPProcessor.Control;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class FullConnectionInfo
	{
		IFullConnectionInterface fullConnectionInterface;

		public NetworkDeviceInfo DeviceInfo
		{
			get { return fullConnectionInterface.DeviceInfo; }
		}

		public FullConnectionInfo(ConnectionInfo info, object userData, ThreadQueue<SocketMessage> socketQueue)
		{
			// The caller's user data is kept on the device info, apart from the transport's own
			// user data slot set below.
			var deviceInfo = new NetworkDeviceInfo {Connection = info, UserData = userData};
			fullConnectionInterface = new FullConnectionNetworkWrapper(deviceInfo, socketQueue);
			// Stores this object in the transport's user data slot, which each wrapper passes to
			// its underlying socket or serial object.
			fullConnectionInterface.UserData = this;
		}

		public FullConnectionInfo(ConnectionInfo info, object userData, ThreadQueue<SerialMessage> socketQueue)
		{
			var deviceInfo = new NetworkDeviceInfo {Connection = info, UserData = userData};
			fullConnectionInterface = new FullConnectionSerialWrapper(deviceInfo, socketQueue);
			fullConnectionInterface.UserData = this;
		}

		public void Connect()
		{
			fullConnectionInterface.Connect();
		}

		public bool Disconnected
		{
			get { return fullConnectionInterface.Disconnected; }
		}

		public bool Send(MODBusRequest data)
		{
			return fullConnectionInterface.Send(data);
		}

		public bool Disconnect()
		{
			return fullConnectionInterface.Disconnect();
		}

		public void Close()
		{
			fullConnectionInterface.Close();
		}
	}
}
