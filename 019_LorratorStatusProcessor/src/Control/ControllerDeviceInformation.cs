/*
 * Pairs a device's information with its last transmit completion percentage, which XML
 * serialization leaves out.
 */
using Lorrator.StatusLibrary.DataEntities;
using System.Xml.Serialization;

namespace Lorrator.StatusProcessor.Control
{
	class ControllerDeviceInformation
	{
		#region Properties
			public DeviceInformation DeviceInformation { get; set; }
			[XmlIgnore]public double? PreviousTransmitPercentageComplete { get; set; }
		#endregion
	}
}
