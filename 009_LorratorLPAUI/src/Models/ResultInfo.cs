using Lorrator.LPAUI.Models.DatabaseEntities;

namespace Lorrator.LPAUI.Models
{
    /// <summary>
    /// Groups one control log with its counts for stages 1 to 3 and the total, matching the four
    /// CountRowType values. Any of these may be left null.
    /// </summary>
    public class ResultInfo
    {

        /// <summary>
        /// Gets or sets the control log.
        /// </summary>
        /// <value>
        /// The control log.
        /// </value>
        public ControlLogInfo Log
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Stage 1 count info.
        /// </summary>
        /// <value>
        /// The Stage 1 count info.
        /// </value>
        public CountInfo Stage1
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Stage 2 count info
        /// </summary>
        /// <value>
        /// The Stage 2 count info.
        /// </value>
        public CountInfo Stage2
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Stage 3 count info
        /// </summary>
        /// <value>
        /// The Stage 3 count info.
        /// </value>
        public CountInfo Stage3
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the total count info
        /// </summary>
        /// <value>
        /// The total count info.
        /// </value>
        public CountInfo Total
        {
            get;
            set;
        }
    }
}
