namespace Lorrator.LPAUI.Controls
{
    /// <summary>
    /// Texts and column minimum widths shared by every device status panel.
    /// </summary>
    public static class DeviceStatusTextInfo
    {
        /// <summary>
        /// The info containers of a panel; the values run 0..n-1, as they index arrays.
        /// </summary>
        public enum ContainerType
        {
            DeviceInfo,
            Contamination,
            Water,
            Temperature
        }

        private static readonly double[] minWidths = new double[System.Enum.GetValues(typeof(ContainerType)).Length];

        public static double GetMinWidth(ContainerType container)
        {
            return minWidths[(int)container];
        }

        public static void SetMinWidth(ContainerType container, double minWidth)
        {
            minWidths[(int)container] = minWidth;
        }

        /// <summary>
        /// The device name shown for an identifier (its ID, or its address before the ID is
        /// known).
        /// </summary>
        public static string Identifier(string id)
        {
            return id ?? string.Empty;
        }
    }
}
