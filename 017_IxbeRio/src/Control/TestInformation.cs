/*
 * Holds two integer settings, Duration and Interval, and two double values, PercentagePerSecond
 * and CurrentPercentage, as plain auto-properties. No logic or validation runs here, so the units
 * and ranges depend on whoever sets them.
 */
#region Using Directives

using System;
#endregion 

namespace IxbeRio.Control
{
    #region Test Information

    class TestInformation
    {
        #region Properties

        public Int32 Duration
        {
            get;
            set;
        }

        public Int32 Interval
        {
            get;
            set;
        }

        public Double PercentagePerSecond
        {
            get;
            set;
        }

        public Double CurrentPercentage
        {
            get;
            set;
        }
        #endregion
    }

    #endregion
}
