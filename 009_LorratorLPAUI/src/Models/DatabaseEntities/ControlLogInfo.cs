using System;

namespace Lorrator.LPAUI.Models.DatabaseEntities
{
    /// <summary>
    /// Details of a control log
    /// </summary>
    public class ControlLogInfo
    {
        /// <summary>
        /// The database unique identifier for this object.
        /// </summary>
        public Guid ID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the machine.
        /// </summary>
        /// <value>
        /// The machine.
        /// </value>
        public UInt32? Machine { get; set; }

        /// <summary>
        /// Gets or sets the test number.
        /// </summary>
        /// <value>
        /// The test number.
        /// </value>
        public Int32? TestNumber { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public Int32? Type { get; set; }

        /// <summary>
        /// Gets or sets the test date time.
        /// </summary>
        /// <value>
        /// The test date time.
        /// </value>
        public DateTime? TestDateTime { get; set; }

        /// <summary>
        /// Gets or sets the test reference.
        /// </summary>
        /// <value>
        /// The test reference.
        /// </value>
        public string TestRef { get; set; }

        /// <summary>
        /// Gets or sets the iso4.
        /// </summary>
        /// <value>
        /// The iso4.
        /// </value>
        public Int32? ISO4 { get; set; }

        /// <summary>
        /// Gets or sets the iso6.
        /// </summary>
        /// <value>
        /// The iso6.
        /// </value>
        public Int32? ISO6 { get; set; }

        /// <summary>
        /// Gets or sets the iso14.
        /// </summary>
        /// <value>
        /// The iso14.
        /// </value>
        public Int32? ISO14 { get; set; }

        /// <summary>
        /// Gets or sets the nas.
        /// </summary>
        /// <value>
        /// The nas.
        /// </value>
        public string NAS_Class { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>
        /// The volume.
        /// </value>
        public Int32? Volume { get; set; }

        /// <summary>
        /// Gets or sets the rh.
        /// </summary>
        /// <value>
        /// The rh.
        /// </value>
        public Double? RH { get; set; }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>
        /// The temperature.
        /// </value>
        public Double? Temperature { get; set; }

        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        /// <value>
        /// The customer.
        /// </value>
        public string Customer { get; set; }

        /// <summary>
        /// Gets or sets the test point.
        /// </summary>
        /// <value>
        /// The test point.
        /// </value>
        public string TestPoint { get; set; }

        /// <summary>
        /// Gets or sets the customer info.
        /// </summary>
        /// <value>
        /// The customer info.
        /// </value>
        public string CustomerInfo { get; set; }
    }
}
