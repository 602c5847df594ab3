using UnityEngine;
using System;
using System.Runtime.InteropServices; // Required for the (bad) MessageBox code.

public static class NativeWinAlert
{
    /// <summary>
    /// Gets the window handle to the active window of a process.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    /// <summary>
    /// Shows a message box with specified text, title, and icon.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    static extern int MessageBox(IntPtr hwnd, String lpText, String lpCaption, uint uType);

    /// <summary>
    /// This is the active window of the calling thread, which may be zero if the game is not
    /// focused.
    /// </summary>
    public static IntPtr GetWindowHandle() 
    {
        return GetActiveWindow();
    }

    public static void Error(string text, string caption)
    {
        try
        {
            Debug.LogError("Showing Windows error box");
            // 0x10 is MB_ICONERROR with a single OK button. The call blocks until the box is
            // dismissed.
            MessageBox(GetWindowHandle(), text, caption, 0x00000010);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}
