using Lorrator.MODTCP.MODTCPProcessor.Control;
using Lorrator.Library.DataEntities.Messages.MODBus;
using System;

namespace Lorrator.MODTCP.MODTCPProcessor.Control.WriteMessages
{
    /// <summary>
    /// <para>
    /// Responsible for writing messages to the devices that do not require an acknowledgment and should be
    /// just fired off.
    /// </para>
    /// </summary>
    class UpdateTime
    {
        /// <summary>
        /// Null when no time is required.
        /// </summary>
        public DateTime? RequiredTime
        {
            get;
            set;
        }
    }
}
