/*
 * Says which top-level entries of the game root are mods, as file and folder name patterns, and
 * the folder in the game root that holds them while online.
 */
public class SwitcherConfig
{
    public string[] ModFiles { get; set; }
    public string[] ModFolders { get; set; }
    public string BackupFolder { get; set; }

    public static SwitcherConfig Default() => new SwitcherConfig
    {
        ModFiles = new[] { "dinput8.dll", "version.dll", "ScriptHook*.dll", "*.asi" },
        ModFolders = new[] { "lml", "scripts" },
        BackupFolder = "DisabledMods"
    };
}
