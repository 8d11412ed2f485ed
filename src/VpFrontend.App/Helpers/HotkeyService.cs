using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using VpFrontend.Core.Services;

namespace VpFrontend.App.Helpers;

/// <summary>
/// Registers the screenshot hotkey with Windows and raises HotkeyPressed when it is pressed, even
/// while another program has the focus.
/// </summary>
public class HotkeyService : IDisposable
{
    private const int HotkeyId = 0x5650;
    private const int WM_HOTKEY = 0x0312;
    private const uint MOD_ALT = 0x0001;
    private const uint MOD_CONTROL = 0x0002;
    private const uint MOD_SHIFT = 0x0004;
    private const uint MOD_NOREPEAT = 0x4000;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hwnd, int id, uint modifiers, uint virtualKey);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hwnd, int id);

    private HwndSource? _source;
    private IntPtr _hwnd;

    public event EventHandler? HotkeyPressed;

    /// <summary>
    /// Registers a hotkey such as "F11" or "Ctrl+Shift+S" (a WPF key name with optional Ctrl+, Alt+
    /// and Shift+) for the window, in place of any earlier one. False when the text cannot be read
    /// or Windows refuses the key.
    /// </summary>
    public bool Register(IntPtr hwnd, string hotkey)
    {
        Unregister();
        if (hwnd == IntPtr.Zero || !TryParse(hotkey, out var modifiers, out var key))
            return false;

        var source = HwndSource.FromHwnd(hwnd);
        var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
        if (source == null || !RegisterHotKey(hwnd, HotkeyId, modifiers | MOD_NOREPEAT, virtualKey))
        {
            LogService.Log($"Could not register hotkey '{hotkey}' (error {Marshal.GetLastWin32Error()})");
            return false;
        }

        _hwnd = hwnd;
        _source = source;
        _source.AddHook(WndProc);
        LogService.Log($"Registered hotkey '{hotkey}'");
        return true;
    }

    public void Dispose()
    {
        Unregister();
    }

    private void Unregister()
    {
        if (_source == null)
            return;

        _source.RemoveHook(WndProc);
        UnregisterHotKey(_hwnd, HotkeyId);
        _source = null;
        _hwnd = IntPtr.Zero;
    }

    private static bool TryParse(string hotkey, out uint modifiers, out Key key)
    {
        modifiers = 0;
        key = Key.None;
        var parts = (hotkey ?? string.Empty).Split('+', StringSplitOptions.TrimEntries);
        for (var i = 0; i < parts.Length - 1; i++)
        {
            switch (parts[i].ToLowerInvariant())
            {
                case "ctrl":
                case "control":
                    modifiers |= MOD_CONTROL;
                    break;
                case "alt":
                    modifiers |= MOD_ALT;
                    break;
                case "shift":
                    modifiers |= MOD_SHIFT;
                    break;
                default:
                    return false;
            }
        }

        return Enum.TryParse(parts[^1], ignoreCase: true, out key) && key != Key.None;
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_HOTKEY && wParam.ToInt32() == HotkeyId)
        {
            handled = true;
            HotkeyPressed?.Invoke(this, EventArgs.Empty);
        }

        return IntPtr.Zero;
    }
}
