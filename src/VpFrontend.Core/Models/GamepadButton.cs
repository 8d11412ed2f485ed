namespace VpFrontend.Core.Models;

/// <summary>
/// Gamepad buttons.
/// </summary>
public enum GamepadButton
{
    /// <summary>
    /// None means no button is assigned to the action.
    /// </summary>
    None,
    // D-Pad
    DPadUp,
    DPadDown,
    DPadLeft,
    DPadRight,
    // Action buttons
    A,
    B,
    X,
    Y,
    // Shoulder buttons
    LeftShoulder,
    RightShoulder,
    // Thumbstick buttons
    LeftThumbstick,
    RightThumbstick,
    // Menu buttons
    Menu,
    View
}
