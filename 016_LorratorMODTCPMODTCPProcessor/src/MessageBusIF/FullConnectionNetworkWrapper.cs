/*
 * Drives a MODBUS device over a TCP client socket. The constructor creates the socket and routes
 * its events into the given socket message queue through an adapter. Connect then installs a data
 * protocol handler picked from the device's protocol. It opens the connection to the device
 * address on the port DeviceProtocol gives for that protocol. Send, Disconnect and ShutDown look
 * at the socket state first, while Close closes without any check.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Simulator.ProtocolHandlers;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class FullConnectionNetworkWrapper : IFullConnectionInterface
	{
		TcpClientSocket client;

		public NetworkDeviceInfo DeviceInfo { get; private set; }

		/// <summary>
		/// Reads and writes the socket's own user data, which FullConnectionInfo sets to itself.
		/// </summary>
		object IFullConnectionInterface.UserData
		{
			get { return client.UserData; }
			set { client.UserData = value; }
		}

		internal FullConnectionNetworkWrapper(NetworkDeviceInfo deviceInfo, ThreadQueue<SocketMessage> socketQueue)
		{
			DeviceInfo = deviceInfo;
			client = new TcpClientSocket();
			client.CallerIF = new ClientSocketAdapter(socketQueue);
		}

		bool IFullConnectionInterface.Disconnected
		{
			get
			{
				// Reports false, meaning not disconnected, when there is no socket.
				if (client == null)
				{
					return false;
				}
				return client.State == ALRITRA.Library.Sockets.BaseSocket.ConnectionState.Disconnected;
			}
		}

		bool IFullConnectionInterface.Send(MODBusRequest data)
		{
			bool retVal = false;
			// Requests are handed to the socket only while it is Connected; otherwise nothing is
			// sent or queued and false comes back.
			if (client != null && client.State == ALRITRA.Library.Sockets.BaseSocket.ConnectionState.Connected)
			{
				client.Send(data);
				retVal = true;
			}
			return retVal;
		}

		void IFullConnectionInterface.Connect()
		{
			if (client != null)
			{
				// MODBus uses the MODBUS TCP handler and Simulator the simulator handler; RTU and
				// any other protocol value fall to the RTU handler.
				switch (DeviceInfo.Connection.Protocol)
				{
					case DeviceProtocol.ProtocolType.MODBus: 
						{
							client.DataProtocolHandler = new MODBusDataProtocolHandler();
							break;
						}
					case DeviceProtocol.ProtocolType.Simulator: 
						{
							client.DataProtocolHandler = new SimulatorProtocolHandler();
							break;
						}
					case DeviceProtocol.ProtocolType.RTU: 
						{
							// RTU frames over the TCP connection
							client.DataProtocolHandler = new MODRTUDataProtocolHandler();
						}
						break;
					default: 
						{
							client.DataProtocolHandler = new MODRTUDataProtocolHandler();
							break;
						}
				}

				// The handler must be set before connecting, so the first bytes received are
				// already framed by it.
				client.Connect(DeviceInfo.Connection.Address, DeviceProtocol.Port(DeviceInfo.Connection.Protocol));
			}
		}

		bool IFullConnectionInterface.Disconnect()
		{
			return DisconnectFromNetwork();
		}

		private bool DisconnectFromNetwork()
		{
			bool retVal = false;
			if (client != null)
			{
				// Close is called, and true returned, only for a connected socket. Disconnect runs
				// in every case, so a socket still connecting or already down reports false.
				if (client.State == ALRITRA.Library.Sockets.BaseSocket.ConnectionState.Connected)
				{
					client.Close();
					retVal = true;
				}

				client.Disconnect();
			}
			return retVal;
		}

		void IFullConnectionInterface.ShutDown()
		{
			// Same steps as Disconnect, with the result dropped.
			DisconnectFromNetwork();
		}

		void IFullConnectionInterface.Close()
		{
			client.Close();
		}
	}
}
