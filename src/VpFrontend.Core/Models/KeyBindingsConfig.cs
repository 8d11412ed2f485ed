namespace VpFrontend.Core.Models;

/// <summary>
/// The keyboard key and gamepad button bound to each action. Keys are stored by their WPF key
/// names (Up, Enter, Escape, D1, ...).
/// </summary>
public class KeyBindingsConfig
{
    public Dictionary<ActionId, ActionBinding> Bindings { get; set => field = value ?? []; } = [];

    public static KeyBindingsConfig CreateDefault()
    {
        return new KeyBindingsConfig
        {
            Bindings =
            {
                [ActionId.FrontendNavigateUp] = new ActionBinding("Up", GamepadButton.DPadUp),
                [ActionId.FrontendNavigateDown] = new ActionBinding("Down", GamepadButton.DPadDown),
                [ActionId.FrontendPlay] = new ActionBinding("Enter", GamepadButton.A),
                [ActionId.FrontendMedia1] = new ActionBinding("D1", GamepadButton.X),
                [ActionId.FrontendMedia2] = new ActionBinding("D2", GamepadButton.Y),
                [ActionId.FrontendMedia3] = new ActionBinding("D3", GamepadButton.LeftShoulder),
                [ActionId.FrontendMedia4] = new ActionBinding("D4", GamepadButton.RightShoulder),
                [ActionId.FrontendFavorites] = new ActionBinding("F", GamepadButton.View),
                [ActionId.FrontendExit] = new ActionBinding("Escape", GamepadButton.B)
            }
        };
    }
}

/// <summary>
/// One action's key name and gamepad button; a null key or GamepadButton.None leaves that device
/// unassigned.
/// </summary>
public class ActionBinding
{
    public ActionBinding()
    {
    }

    public ActionBinding(string? key, GamepadButton gamepadButton)
    {
        Key = key;
        GamepadButton = gamepadButton;
    }

    public string? Key { get; set; }
    public GamepadButton GamepadButton { get; set; }
}
