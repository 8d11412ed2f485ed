namespace VpFrontend.Core.Models;

/// <summary>
/// Actions that the input bindings map keys and buttons onto.
/// </summary>
public enum ActionId
{
    NavigateUp,
    NavigateDown,
    LaunchTable,
    ActionButton1,
    ActionButton2,
    ActionButton3,
    ActionButton4,
    ToggleFavoriteFilter,
    Exit
}
