using System;

namespace Lorrator.LPAUI.Models.DatabaseEntities
{
    /// <summary>
    /// Details of a count
    /// </summary>
    public class CountInfo
    {
        /// <summary>
        /// The database unique identifier for this object.
        /// </summary>
        public Guid CountID { get; set; }
        public Guid ForeignID { get; set; }

        /// <summary>
        /// The explicit numbers keep each member's value fixed if members are reordered or new ones
        /// are added.
        /// </summary>
        public enum CountRowType
        {
            Total = 0,
            Stage1 = 1,
            Stage2 = 2,
            Stage3 = 3
        }
        /// <summary>
        /// Gets or sets the count row type.
        /// </summary>
        /// <value>
        /// The count row type.
        /// </value>
        public CountRowType CountType { get; set; }

        /// <summary>
        /// The kind of count details.
        /// </summary>
        public enum CountDetailsType
        {
            Standard = 0
        }
        public CountDetailsType CountDetails { get; set; }
        /// <summary>
        /// ResultHelper.Format reads this array by index: up to index 7 for the AS4059 table 2
        /// formats and index 6 for the other class formats.
        /// </summary>
        public UInt32[] Values { get; set; }
        /// <summary>
        /// Gets or sets the ISO code.
        /// </summary>
        /// <value>
        /// The ISO code.
        /// </value>
        public string ISO { get; set; }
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
    }
}
