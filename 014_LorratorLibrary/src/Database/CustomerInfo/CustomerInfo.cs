/*
 * Serializable data holders for customer-supplied test details: filterability measurements,
 * membrane figures and result values, each a nullable double so that an unset value stays null
 * rather than zero.
 */
using System;

namespace Lorrator.Library.Database.CustomerInfo
{
	/// <summary>
	/// Every property here is a plain auto-property with no range or unit check, so any value is
	/// stored as given.
	/// </summary>
	[Serializable]
	public class CustomerInfoFilterability
	{
        public double? Volume { get; set; }
        public double? Time
        {
            get;
            set;
        }

        public double? Area
        {
            get;
            set;
        }

        public double? Index
        {
            get;
            set;
        }
	}

	[Serializable]
	public class CustomerInfoMembrane
	{
		public double? Size { get; set; }
		public double? Volume { get; set; }
		public double? PoreSize { get; set; }
	}

	[Serializable]
	public class CustomerInfoResult
	{
		public double? Water { get; set; }
		public double? Filterability { get; set; }
		public double? Viscosity { get; set; }
		public double? ViscosityTemperature { get; set; }
		public double? TAN { get; set; }
	}
}
