/*
 * Lets another process bring this window forward: a hook on the window's message loop watches for
 * a message id registered by name, then restores and activates the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AGATHA_Resources
{
    /// <summary>
    /// A window that comes to the front when another process broadcasts the registered window
    /// message "AGATHA_Resources.CustomWindow.BringToFront", unless AcceptBringWindowToFrontMessage
    /// is false.
    /// </summary>
    public class CustomWindow : Window
    {
        /// <summary>
        /// Registered on first use; every process registering the same string gets the same id.
        /// </summary>
        private static readonly Lazy<int> BringToFrontMessage =
            new Lazy<int>(() => RegisterWindowMessage("AGATHA_Resources.CustomWindow.BringToFront"));

        public bool AcceptBringWindowToFrontMessage { get; set; } = true;

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The HWND exists only from this point, so the hook cannot be added earlier.
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (AcceptBringWindowToFrontMessage && msg == BringToFrontMessage.Value)
            {
                if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                Activate();
                // Marked handled so that no other hook or the default window procedure acts on
                // this message.
                handled = true;
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string lpString);
    }
}
