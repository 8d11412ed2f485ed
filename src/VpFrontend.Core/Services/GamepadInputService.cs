using System.Runtime.InteropServices;
using VpFrontend.Core.Models;

namespace VpFrontend.Core.Services;

/// <summary>
/// Reads the first connected controller through XInput and reports each button once as it goes
/// down.
/// </summary>
public class GamepadInputService
{
    private const int MaxControllers = 4;
    private const uint ErrorSuccess = 0;

    /// <summary>
    /// XInput's button flags, in the order they are reported when pressed together.
    /// </summary>
    private static readonly (ushort Flag, GamepadButton Button)[] ButtonFlags =
    {
        (0x0001, GamepadButton.DPadUp),
        (0x0002, GamepadButton.DPadDown),
        (0x0004, GamepadButton.DPadLeft),
        (0x0008, GamepadButton.DPadRight),
        (0x1000, GamepadButton.A),
        (0x2000, GamepadButton.B),
        (0x4000, GamepadButton.X),
        (0x8000, GamepadButton.Y),
        (0x0100, GamepadButton.LeftShoulder),
        (0x0200, GamepadButton.RightShoulder),
        (0x0040, GamepadButton.LeftThumbstick),
        (0x0080, GamepadButton.RightThumbstick),
        (0x0010, GamepadButton.Menu),
        (0x0020, GamepadButton.View)
    };

    [StructLayout(LayoutKind.Sequential)]
    private struct XInputGamepad
    {
        public ushort Buttons;
        public byte LeftTrigger;
        public byte RightTrigger;
        public short ThumbLX;
        public short ThumbLY;
        public short ThumbRX;
        public short ThumbRY;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XInputState
    {
        public uint PacketNumber;
        public XInputGamepad Gamepad;
    }

    [DllImport("xinput1_4.dll")]
    private static extern uint XInputGetState(uint userIndex, out XInputState state);

    private bool _xinputMissing;
    private ushort _reportedButtons;

    /// <summary>
    /// True with the button when one has gone down since it was last reported; false when none has,
    /// or when no controller or no XInput is there.
    /// </summary>
    public bool PollGamepadInput(out GamepadButton button)
    {
        button = GamepadButton.None;
        if (_xinputMissing)
            return false;

        ushort down;
        try
        {
            if (!TryReadButtons(out down))
            {
                _reportedButtons = 0;
                return false;
            }
        }
        catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
        {
            _xinputMissing = true;
            LogService.Log("XInput is not available, gamepad input is off");
            return false;
        }

        // Released buttons may be reported again; held ones are reported once.
        _reportedButtons &= down;
        foreach (var (flag, gamepadButton) in ButtonFlags)
        {
            if ((down & flag) != 0 && (_reportedButtons & flag) == 0)
            {
                _reportedButtons |= flag;
                button = gamepadButton;
                return true;
            }
        }

        return false;
    }

    private static bool TryReadButtons(out ushort buttons)
    {
        for (uint index = 0; index < MaxControllers; index++)
        {
            if (XInputGetState(index, out var state) == ErrorSuccess)
            {
                buttons = state.Gamepad.Buttons;
                return true;
            }
        }

        buttons = 0;
        return false;
    }
}
