/*
 * Checks that ConfigService writes a config to a path whose folder does not exist yet and reads it
 * back unchanged. It also checks that a missing or unparsable file yields default settings instead
 * of an exception.
 */
using VpFrontend.Core.Models;
using VpFrontend.Core.Services;
using Xunit;

namespace VpFrontend.Core.Tests;

public class ConfigServiceTests
{
    [Fact]
    public void SavedConfig_LoadsBackWhole()
    {
        // The sub folder is not created beforehand, so Save must create the parent directory
        // itself.
        var path = Path.Combine(StandIn.NewFolder(), "sub", "config.json");
        var config = new AppConfig
        {
            TableFolders = { "/tables" },
            Executables = { new ExecutableProfile { Id = "a", Name = "Player", ExePath = "/sim/player" } },
            DefaultExecutableId = "a",
            Hotkey = "Ctrl+F10",
            ScreenshotFormat = "jpg",
            LaunchMode = "Fullscreen",
            Button1Label = "FLYER",
            Button4Folder = "/videos",
            SnapFolder = "/snaps",
            WheelFolder = "/wheels"
        };
        config.Tables.Add(new TableEntry
        {
            TablePath = "/tables/Test.vpx", IsFavorite = true, PlayCount = 3,
            LastPlayedUtc = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), Year = 1992,
            Manufacturer = "Maker", Theme = "Space", AlternativeLauncher = "/sim/other", Button2ImagePath = "/b2.png"
        });
        config.KeyBindings!.Bindings[ActionId.FrontendExit] = new ActionBinding("Q", GamepadButton.Menu);

        new ConfigService(path).Save(config);
        var loaded = new ConfigService(path).Load();

        // Comparing the JSON of both objects catches any property that Save or Load drops or
        // alters, without one assert per field.
        var expected = System.Text.Json.JsonSerializer.Serialize(config);
        Assert.Equal(expected, System.Text.Json.JsonSerializer.Serialize(loaded));
        // DisplayName comes from the file name without its extension, so /tables/Test.vpx gives
        // Test.
        Assert.Equal("Test", loaded.Tables[0].DisplayName);
        Assert.Equal("Q", loaded.KeyBindings!.Bindings[ActionId.FrontendExit].Key);
    }

    [Fact]
    public void MissingOrBrokenFile_GivesDefaults()
    {
        var folder = StandIn.NewFolder();
        var broken = Path.Combine(folder, "broken.json");
        File.WriteAllText(broken, "{ not json");

        foreach (var config in new[] { new ConfigService(Path.Combine(folder, "missing.json")).Load(), new ConfigService(broken).Load() })
        {
            Assert.Empty(config.Tables);
            Assert.Empty(config.Executables);
            Assert.False(string.IsNullOrWhiteSpace(config.Hotkey));
            Assert.NotEqual("Fullscreen", config.LaunchMode);
            // Sorting the keys and comparing them with every ActionId value shows that the
            // defaults bind each action exactly once.
            Assert.Equal(Enum.GetValues<ActionId>(), config.KeyBindings!.Bindings.Keys.Order());
        }
    }
}
