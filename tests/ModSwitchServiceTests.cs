/*
 * Runs the mode switch on a temporary game root with the default configuration, as MainForm does.
 */
using System;
using System.IO;
using Xunit;

public class ModSwitchServiceTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own uniquely named temporary game root, so tests never see each
    /// other's files.
    /// </summary>
    private readonly string _gameDir = Path.Combine(Path.GetTempPath(), "switcher-" + Guid.NewGuid().ToString("N"));

    public ModSwitchServiceTests() => Directory.CreateDirectory(_gameDir);

    /// <summary>
    /// The recursive delete also removes DisabledMods and any manifest left behind.
    /// </summary>
    public void Dispose() => Directory.Delete(_gameDir, true);

    private string InGame(params string[] parts) => Path.Combine(_gameDir, Path.Combine(parts));

    [Fact]
    public void RoundTripMovesModsOutAndBack()
    {
        // game.exe matches no default pattern and must stay put. dinput8.dll matches exactly,
        // trainer.asi matches *.asi, and the lml folder is moved whole with its contents.
        File.WriteAllText(InGame("game.exe"), "game");
        File.WriteAllText(InGame("dinput8.dll"), "loader");
        File.WriteAllText(InGame("trainer.asi"), "asi");
        Directory.CreateDirectory(InGame("lml"));
        File.WriteAllText(InGame("lml", "mod.xml"), "xml");
        var service = new ModSwitchService(_gameDir, SwitcherConfig.Default());

        service.GoOnline();

        Assert.True(File.Exists(InGame("switcher.manifest.json")));
        Assert.True(File.Exists(InGame("game.exe")));
        Assert.True(File.Exists(InGame("DisabledMods", "dinput8.dll")));
        Assert.True(File.Exists(InGame("DisabledMods", "trainer.asi")));
        Assert.True(File.Exists(InGame("DisabledMods", "lml", "mod.xml")));
        Assert.False(File.Exists(InGame("dinput8.dll")));
        Assert.False(Directory.Exists(InGame("lml")));

        service.GoStory();

        Assert.False(File.Exists(InGame("switcher.manifest.json")));
        // Comparing the contents, not just existence, shows that the same files came back.
        Assert.Equal("loader", File.ReadAllText(InGame("dinput8.dll")));
        Assert.Equal("asi", File.ReadAllText(InGame("trainer.asi")));
        Assert.Equal("xml", File.ReadAllText(InGame("lml", "mod.xml")));
        Assert.Equal("game", File.ReadAllText(InGame("game.exe")));
    }

    [Fact]
    public void GoOnlineWithNoModsStillWritesTheManifest()
    {
        var service = new ModSwitchService(_gameDir, SwitcherConfig.Default());

        service.GoOnline();
        // Even with no matching entries, GoOnline writes an empty JSON list, so the online mode
        // still registers. GoStory then deletes the manifest without moving anything.
        Assert.Equal("[]", File.ReadAllText(InGame("switcher.manifest.json")));

        service.GoStory();
        Assert.False(File.Exists(InGame("switcher.manifest.json")));
    }
}
