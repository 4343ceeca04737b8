/*
 * Moves the mods between the game root and the backup folder. GoOnline moves every top-level entry
 * that the config names into the backup folder and writes the manifest last, since its presence is
 * the mode; GoStory moves the entries the manifest lists back and deletes it last. Nothing is
 * caught here: MainForm turns a denied access into an offer to relaunch elevated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public class ModSwitchService
{
    private readonly string _gameDir;
    private readonly SwitcherConfig _config;

    public ModSwitchService(string gameDir, SwitcherConfig config)
    {
        _gameDir = gameDir;
        _config = config;
    }

    private string BackupDir => Path.Combine(_gameDir, _config.BackupFolder);
    private string ManifestPath => Path.Combine(_gameDir, "switcher.manifest.json");

    public void GoOnline()
    {
        Directory.CreateDirectory(BackupDir);
        var moved = new List<string>();

        var entries = _config.ModFiles.SelectMany(pattern => Directory.GetFiles(_gameDir, pattern))
            .Concat(_config.ModFolders.SelectMany(pattern => Directory.GetDirectories(_gameDir, pattern)));

        foreach (var path in entries)
        {
            var name = Path.GetFileName(path);
            Move(path, Path.Combine(BackupDir, name));
            moved.Add(name);
        }

        File.WriteAllText(ManifestPath, JsonSerializer.Serialize(moved));
    }

    public void GoStory()
    {
        var names = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(ManifestPath));

        foreach (var name in names)
            Move(Path.Combine(BackupDir, name), Path.Combine(_gameDir, name));

        File.Delete(ManifestPath);
    }

    private static void Move(string from, string to)
    {
        if (Directory.Exists(from)) Directory.Move(from, to);
        else File.Move(from, to);
    }
}
