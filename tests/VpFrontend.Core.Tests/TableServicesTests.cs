/*
 * Exercises the table services against real temporary folders. The tests cover scanning that
 * merges found .vpx files with existing entries, executable resolution that falls back from the
 * alternative launcher to the default profile and then the first profile, and launching that
 * counts a play and saves it. They also cover media linking that fills only missing or broken
 * button paths, the screenshot lookup beside the table, and gamepad polling that reports nothing.
 */
using VpFrontend.Core.Models;
using VpFrontend.Core.Services;
using Xunit;

namespace VpFrontend.Core.Tests;

public class TableServicesTests
{
    [Fact]
    public void Scan_KeepsExistingEntries_AddsNewFiles_DropsVanishedOnes()
    {
        var folder = StandIn.NewFolder();
        var kept = StandIn.CreateFile(folder, "Beta.vpx");
        Directory.CreateDirectory(Path.Combine(folder, "more"));
        // The upper-case extension checks that the scan matches .vpx regardless of case.
        var added = StandIn.CreateFile(Path.Combine(folder, "more"), "Alpha.VPX");
        StandIn.CreateFile(folder, "notes.txt");
        var existing = new List<TableEntry>
        {
            new() { TablePath = kept, IsFavorite = true, PlayCount = 7, AlternativeLauncher = "/sim/other" },
            new() { TablePath = Path.Combine(folder, "Gone.vpx"), PlayCount = 2 }
        };

        // The subfolder is also listed on its own, and one folder does not exist.
        var tables = new TableScanner().ScanFolders(
            new[] { folder, Path.Combine(folder, "more"), Path.Combine(folder, "missing") }, existing);

        // The subfolder is listed directly and is also reached by recursion, yet Alpha appears
        // once. Results sort by file name, so Alpha in the subfolder comes before Beta.
        Assert.Equal(new[] { added, kept }, tables.Select(t => t.TablePath));
        // The kept table is the same object, so its favorite flag, play count and launcher
        // survive. Gone.vpx has no file and is dropped.
        Assert.Same(existing[0], tables[1]);
        // A newly found file gets a fresh entry with zero plays.
        Assert.Equal(0, tables[0].PlayCount);
    }

    [Fact]
    public void ResolveExecutable_PrefersAlternativeLauncher_ThenDefault_ThenFirstProfile()
    {
        var resolver = new ExeResolver();
        var config = new AppConfig
        {
            Executables =
            {
                new ExecutableProfile { Id = "first", ExePath = "/sim/first" },
                new ExecutableProfile { Id = "default", ExePath = "/sim/default" }
            },
            DefaultExecutableId = "default"
        };
        var table = new TableEntry { TablePath = "/tables/t.vpx", AlternativeLauncher = "/sim/alt" };

        Assert.Equal("/sim/alt", resolver.ResolveExecutable(table, config));
        // A whitespace launcher counts as unset, so resolution falls back to the default profile.
        table.AlternativeLauncher = " ";
        Assert.Equal("/sim/default", resolver.ResolveExecutable(table, config));
        config.DefaultExecutableId = "removed";
        // A default id that matches no profile falls back to the first profile in the list.
        Assert.Equal("/sim/first", resolver.ResolveExecutable(table, config));
        config.Executables.Clear();
        // With no profiles at all the result is null, which TableLauncher turns into an
        // InvalidOperationException.
        Assert.Null(resolver.ResolveExecutable(table, config));
        Assert.True(resolver.ValidateExecutable(StandIn.ExePath));
        // An existing program passes validation, and a path that points to no file fails.
        Assert.False(resolver.ValidateExecutable("/sim/first"));
    }

    [Fact]
    public void LaunchTable_StartsTheTable_CountsThePlayInTheSavedConfig()
    {
        var folder = StandIn.NewFolder();
        var table = StandIn.CreateFile(folder);
        var configService = new ConfigService(Path.Combine(folder, "config.json"));
        var config = configService.Load();
        config.TableFolders.Add(folder);
        config.Executables.Add(new ExecutableProfile { Id = "sim", Name = "Simulator", ExePath = StandIn.ExePath });
        // Scanning turns the folder into a single TableEntry, and that entry is launched and has
        // its statistics saved.
        config.Tables = new TableScanner().ScanFolders(config.TableFolders, config.Tables);
        var launcher = new TableLauncher(new ExeResolver(), configService);

        var process = launcher.LaunchTable(config.Tables[0], config);
        try
        {
            Assert.Same(process, launcher.LastLaunchedProcess);
            Assert.Equal(table, launcher.LastLaunchedTablePath);
            Assert.False(process.HasExited);
            // Loading from disk again shows that the count and time were saved, not just changed
            // in memory.
            var saved = configService.Load().Tables.Single();
            Assert.Equal(1, saved.PlayCount);
            // The last played time is in UTC and must fall within the last minute.
            Assert.InRange(saved.LastPlayedUtc!.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }
        finally
        {
            StandIn.Stop(process);
        }
    }

    [Fact]
    public void AutoLink_LinksMediaByTableName_KeepsTheUsersChoice()
    {
        var folder = StandIn.NewFolder();
        var images = Directory.CreateDirectory(Path.Combine(folder, "images")).FullName;
        var videos = Directory.CreateDirectory(Path.Combine(folder, "videos")).FullName;
        var linkedImage = StandIn.CreateFile(images, "Test Table.jpg");
        var linkedVideo = StandIn.CreateFile(videos, "Test Table.mp4");
        // A .png in the video folder must not be taken as the video, since only the .mp4 is
        // expected for button 4.
        StandIn.CreateFile(videos, "Test Table.png");
        var chosen = StandIn.CreateFile(folder, "chosen.png");
        // Button 1 points at a file that does not exist, so it gets replaced. Button 2 points at
        // an existing file and must be kept.
        var table = new TableEntry
        {
            TablePath = Path.Combine(folder, "Test Table.vpx"),
            Button1ImagePath = Path.Combine(folder, "deleted.png"),
            Button2ImagePath = chosen
        };
        var linker = new ButtonImageAutoLinker();

        // True reports that paths were linked. The second call finds nothing left to link and
        // returns false, even with a folder that does not exist.
        Assert.True(linker.AutoLinkButtonImages(new[] { table }, images, images, null, videos));

        Assert.Equal(linkedImage, table.Button1ImagePath);
        Assert.Equal(chosen, table.Button2ImagePath);
        // No folder was given for the third button, so its path stays unset.
        Assert.Null(table.Button3ImagePath);
        Assert.Equal(linkedVideo, table.Button4VideoPath);
        Assert.False(linker.AutoLinkButtonImages(new[] { table }, images, images, Path.Combine(folder, "missing"), videos));
    }

    [Fact]
    public void ResolveImagePath_FindsTheScreenshotBesideTheTable()
    {
        var folder = StandIn.NewFolder();
        var table = StandIn.CreateFile(folder);
        var resolver = new TableImageResolver();

        // Before the screenshot exists there is nothing to find. After that, a .jpeg with the
        // table's name is picked up.
        Assert.Null(resolver.ResolveImagePath(table));
        var screenshot = StandIn.CreateFile(folder, "Test Table.jpeg");
        Assert.Equal(screenshot, resolver.ResolveImagePath(table));
    }

    [Fact]
    public void PollGamepadInput_WithoutXInput_ReportsNothing()
    {
        var gamepad = new GamepadInputService();

        // Both polls report no press and leave the button at None.
        Assert.False(gamepad.PollGamepadInput(out var button));
        Assert.False(gamepad.PollGamepadInput(out button));
        Assert.Equal(GamepadButton.None, button);
    }
}
