/*
 * Describes one MODBus transaction aimed at Address: register area, start, quantity and values,
 * with TransactionID and UnitID fields that MODBusResponse also has.
 */
using System;
using System.Collections.Generic;
using Lorrator.Library.Hardware;

namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    public class MODBusRequest
    {
        public string Address { get; set; }
        public UInt16 TransactionID { get; set; }

        // common read write fields
        public bool Read { get; set; }
        public HardwareLayout.Function Type { get; set; }
        public UInt16 Start { get; set; }
        public UInt16 Quantity { get; set; }
        public List<UInt16> Values { get; set; }
        public byte UnitID { get; set; }
        public string Description { get; set; }
    }
}
