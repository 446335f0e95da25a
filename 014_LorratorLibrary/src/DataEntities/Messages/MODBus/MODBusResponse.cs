/*
 * Decoded reply to a MODBus transaction. Error, Start, Quantity and DownloadStructureSize are
 * nullable, so a reply can leave out whatever it did not contain.
 */
using System;
using System.Collections.Generic;
using Lorrator.Library.Hardware;

namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    public class MODBusResponse
    {
        /// <summary>
        /// Null when the reply carries no error code.
        /// </summary>
        public Byte? Error { get; set; }
        public UInt16 TransactionID { get; set; }
        public bool CRCError { get; set; }

        // read access fields
        public bool Read { get; set; }
        public HardwareLayout.Function Type { get; set; }
        public UInt16? Start { get; set; }
        public UInt16? Quantity { get; set; }
        public List<UInt16> Values { get; set; }

        // other common fields
        public byte UnitID { get; set; }

        // extended structure
        public int? DownloadStructureSize { get; set; }
    }
}
