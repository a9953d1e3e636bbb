// Stand-in for the host framework's small helper types the parts call (start-stage arguments, window
// lookup, Win32 calls, visual-tree search), not the framework itself.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace I4Framework
{
    /// <summary>What the host passes to the launcher's I4EventInitialize at each start stage.</summary>
    public class I4EventArgs : EventArgs
    {
        public Define.Status Status;
        public object Data;

        public I4EventArgs(Define.Status status, object data = null)
        {
            Status = status;
            Data = data;
        }
    }

    /// <summary>Finds the main window of a process.</summary>
    public class MyProcess2
    {
        public IntPtr FindWindowsHandle(int processId)
        {
            try { return Process.GetProcessById(processId).MainWindowHandle; }
            catch (ArgumentException) { return IntPtr.Zero; }
        }
    }

    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}

namespace I4Framework.Utilities
{
    public static class TreeHelper
    {
        /// <summary>The element of type T at the point, or its nearest ancestor of that type.</summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as T;
        }
    }
}
