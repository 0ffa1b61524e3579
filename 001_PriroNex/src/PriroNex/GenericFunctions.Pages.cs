using System.Windows;

namespace PriroNex
{
    public static partial class GenericFunctions
    {
        /// <summary>
        /// Restores the window if minimized and brings it in front of the others (before a message box is shown over it).
        /// </summary>
        public static void BringWindowToFront(Window window)
        {
            if (window == null)
                return;
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }
    }
}
