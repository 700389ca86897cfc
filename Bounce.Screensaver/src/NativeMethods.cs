/*
 * Declares the user32 functions and flags for making one window a visible child of another,
 * rewriting its style, sizing it to the parent's client rectangle, checking that a handle still
 * names a window, and hiding the cursor.
 */
using System.Runtime.InteropServices;

namespace Bounce.Screensaver;

/// <summary>The user32 calls the preview host and the cursor handling need.</summary>
internal static class NativeMethods
{
    public const int GWL_STYLE = -16;
    public const int WS_CHILD = 0x40000000;
    public const int WS_VISIBLE = 0x10000000;
    public const uint SWP_NOZORDER = 0x0004;
    public const uint SWP_NOACTIVATE = 0x0010;

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll", SetLastError = true)]
    public static extern nint SetParent(nint hWndChild, nint hWndNewParent);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW", SetLastError = true)]
    public static extern nint GetWindowLongPtr(nint hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
    public static extern nint SetWindowLongPtr(nint hWnd, int nIndex, nint dwNewLong);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool GetClientRect(nint hWnd, out RECT lpRect);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    public static extern bool IsWindow(nint hWnd);

    /// <summary>
    /// ShowCursor raises or lowers a display counter and returns it; the cursor shows while the
    /// counter is zero or more, so hide and show calls must pair.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int ShowCursor(bool bShow);
}
