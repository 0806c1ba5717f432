/*
 * Declares native Windows calls used to round a window's corners, either through the DWM
 * corner-preference attribute or through a rounded-rectangle GDI region.
 */
using System;
using System.Runtime.InteropServices;

internal static class NativeMethods
{
    internal enum DwmWindowAttribute : uint
    {
        WindowCornerPreference = 33u,
    }

    /// <summary>
    /// Values run from 0 to 3 in declaration order and are passed by reference to
    /// DwmSetWindowAttribute.
    /// </summary>
    internal enum CornerPreference
    {
        Default,
        DoNotRound,
        Round,
        RoundSmall
    }

    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern long DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute attribute, ref CornerPreference value, uint size);

    [DllImport("Gdi32.dll")]
    internal static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int ellipseWidth, int ellipseHeight);
}
