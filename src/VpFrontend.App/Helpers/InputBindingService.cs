using System;
using System.Collections.Generic;
using System.Windows.Input;
using VpFrontend.Core.Models;

namespace VpFrontend.App.Helpers;

/// <summary>
/// Resolves keys and gamepad buttons to actions through the configured bindings.
/// </summary>
public class InputBindingService
{
    private readonly Dictionary<Key, ActionId> _keyActions = new();
    private readonly Dictionary<GamepadButton, ActionId> _gamepadActions = new();

    public InputBindingService(KeyBindingsConfig config)
    {
        UpdateConfig(config);
    }

    /// <summary>
    /// Key names are parsed to Key values, so aliases of one key (Enter and Return) match alike.
    /// </summary>
    public void UpdateConfig(KeyBindingsConfig config)
    {
        _keyActions.Clear();
        _gamepadActions.Clear();
        foreach (var (action, binding) in config.Bindings)
        {
            if (Enum.TryParse<Key>(binding.Key, ignoreCase: true, out var key) && key != Key.None)
                _keyActions.TryAdd(key, action);
            if (binding.GamepadButton != GamepadButton.None)
                _gamepadActions.TryAdd(binding.GamepadButton, action);
        }
    }

    public bool TryResolveActionFromKey(Key key, out ActionId action)
    {
        return _keyActions.TryGetValue(key, out action);
    }

    public bool TryResolveActionFromGamepad(GamepadButton button, out ActionId action)
    {
        return _gamepadActions.TryGetValue(button, out action);
    }
}
