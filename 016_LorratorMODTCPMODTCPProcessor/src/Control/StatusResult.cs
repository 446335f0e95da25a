using static Lorrator.Library.Hardware.HardwareLayout;
using System.Linq;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    ///  Encapsulates the status and counts as read from registers 0-6
    /// </summary>
    class StatusResult
    {
        /// <summary>
        /// How much of the test has completed between 0-1000 (10%)
        /// </summary>
        internal ushort PercentageCompletex10
        { get; set; }
        /// <summary>
        /// The state of the current process
        /// </summary>
        internal Status Status
        { get; set; }
        /// <summary>
        /// Additional status information about the current test
        /// </summary>
        internal StatusFlags StatusFlags
        { get; set; }
        /// <summary>
        /// Value used to indicate state where a new result is possibly waiting
        /// </summary>
        internal NewResultState ResultAvailable
        {
            get;
            set;
        }
        /// <summary>
        /// True only while the device reports Status.Testing, whatever the result flags say.
        /// </summary>
        internal bool Testing
        {
            get
            {
                return Status == Status.Testing;
            }
        }
        /// <summary>
        /// Tests only the Complete bit, so other flags set at the same time do not change the answer.
        /// </summary>
        internal bool CanReadResult
        {
            get
            {
                return (this.StatusFlags & StatusFlags.Complete) == StatusFlags.Complete;
            }
        }
        /// <summary>
        /// Lets a result that has been read once be marked Processed, so the same test is not
        /// handled twice while the device still reports it.
        /// </summary>
        internal enum NewResultState
        {
            /// <summary>
            /// Nothing available to read
            /// </summary>
            None,
            /// <summary>
            /// New result waiting for processing
            /// </summary>
            CanProcess,
            /// <summary>
            /// Already read result for current test
            /// </summary>
            Processed
        }
    }
}
