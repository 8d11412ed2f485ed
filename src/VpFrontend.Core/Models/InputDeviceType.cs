namespace VpFrontend.Core.Models;

/// <summary>
/// Types of input devices.
/// </summary>
public enum InputDeviceType
{
    /// <summary>
    /// Tells whether a binding belongs to the keyboard or to the gamepad.
    /// </summary>
    Keyboard,
    Gamepad
}
