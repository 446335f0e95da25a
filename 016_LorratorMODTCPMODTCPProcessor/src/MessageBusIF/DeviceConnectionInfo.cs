/*
 * Holds a network device's address details together with the TCP client socket used to reach it.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.MODTCP.MODTCPProcessor.Control;
using ALRITRA.Library.Sockets.Connection;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class DeviceConnectionInfo
	{
		public NetworkDeviceInfo AddressInfo { get; set; }
	
		public TcpClientSocket ClientSocket { get; set; }
	}
}
