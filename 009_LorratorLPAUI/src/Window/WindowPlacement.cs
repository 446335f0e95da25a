/*
 * Saves and restores a window's position, size and show state. It passes the Win32 WINDOWPLACEMENT
 * structure through user32's GetWindowPlacement and SetWindowPlacement, converting it to and from
 * an XML string with the library's XmlHelper. GetPlacement produces the string and SetPlacement
 * checks and applies it. The two extension methods let a WPF Window be used in place of a raw
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using System.Text;

namespace Lorrator.LPAUI.Window
{
    // RECT structure required by WINDOWPLACEMENT structure
    [Serializable]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }

    // POINT structure required by WINDOWPLACEMENT structure
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;
        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    // WINDOWPLACEMENT structure of GetWindowPlacement/SetWindowPlacement
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 requires this to hold the structure's byte size; SetPlacement fills it in before
        /// applying a placement.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    public static class WindowPlacement
    {
        // Serializer to convert WINDOWPLACEMENT into XML
        private static System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
        private static System.Text.Encoding encoding = new UTF8Encoding();

        // Flags
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        // P/Invoke declaration for SetWindowPlacement
        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        // P/Invoke declaration for GetWindowPlacement
        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        public static bool SetPlacement(IntPtr windowHandle, string placementXml)
        {
            bool bFoundValidCoordinates = false;

            if (string.IsNullOrEmpty(placementXml))
            {
                return bFoundValidCoordinates;
            }
            try
            {
                WINDOWPLACEMENT placement = (WINDOWPLACEMENT)ALRITRA.Library.Helpers.XmlHelper.FromString(placementXml, typeof(WINDOWPLACEMENT));
                // Accepts only a non-empty rectangle whose right and bottom edges lie beyond 10.
                // For example, 100,100 to 900,700 passes, while 0,0 to 5,400 fails because Right
                // is 5.
                if (placement.normalPosition.Left < placement.normalPosition.Right &&
                    placement.normalPosition.Right > 10 &&
                    placement.normalPosition.Top < placement.normalPosition.Bottom &&
                    placement.normalPosition.Bottom > 10)
                {
                    bFoundValidCoordinates = true;
                }

                if (bFoundValidCoordinates)
                {
                    // Length and flags are reset rather than taken from the XML, so stored values
                    // for them have no effect.
                    placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                    placement.flags = 0;
                    // A window saved while minimised is restored in its normal state; other show
                    // commands pass through unchanged.
                    placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
                    SetWindowPlacement(windowHandle, ref placement);
                }
            }
            catch
            { }

            // The result reports only whether the coordinates passed the check, and any exception
            // is swallowed. A parse error gives false, while a SetWindowPlacement call that fails
            // still gives true.
            return bFoundValidCoordinates;
        }

        public static string GetPlacement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            GetWindowPlacement(windowHandle, out placement);

            string placementXml = null;
            
            try
            {
                placementXml = ALRITRA.Library.Helpers.XmlHelper.ToString(placement);
            }
            catch
            { }

            // This is null when serialization throws; callers get no other sign of failure.
            return placementXml;     
        }

        // Extension method to window class to hide SetPlacement/ GetPlacement internals
        public static void SetPlacement(this System.Windows.Window window, string placementXml)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's Win32 window has been
            // created, so these calls act on a real window only after that point.
            SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
        }

        public static string GetPlacement(this System.Windows.Window window)
        {
            return GetPlacement(new WindowInteropHelper(window).Handle);
        }
    }
}
