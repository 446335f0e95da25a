using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lorrator.Library.Network
{
    /// <summary>
    /// A network interface's name and the broadcast address of one of its IPv4 addresses.
    /// </summary>
    public class IPv4NIC
    {
        public string Name { get; set; }

        public IPAddress BroadcastAddress { get; set; }
    }

    /// <summary>
    /// Lists the IPv4 interfaces that are up, the loopback interface included, with their
    /// broadcast addresses.
    /// </summary>
    public static class NICHelper
    {
        public static List<IPv4NIC> IPv4List
        {
            get
            {
                List<IPv4NIC> list = new List<IPv4NIC>();
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null)
                        {
                            continue;
                        }
                        byte[] address = unicast.Address.GetAddressBytes();
                        byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                        for (int i = 0; i < address.Length; i++)
                        {
                            address[i] = (byte)(address[i] | ~mask[i]);
                        }
                        list.Add(new IPv4NIC { Name = nic.Name, BroadcastAddress = new IPAddress(address) });
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// One entry for each broadcast address, the first interface that has it.
        /// </summary>
        public static List<IPv4NIC> GetUniqueBroadcasts()
        {
            return IPv4List.GroupBy(n => n.BroadcastAddress.ToString()).Select(g => g.First()).ToList();
        }
    }
}
