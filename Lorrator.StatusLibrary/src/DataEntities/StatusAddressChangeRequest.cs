using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Moves the device with this hardware address to a new address.
	/// </summary>
	[Serializable]
	public class StatusAddressChangeRequest
	{
		public string Address { get; set; }

		public string HardwareAddress { get; set; }
	}
}
