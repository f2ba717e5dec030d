namespace SVR07Launcher;

public static class Paths
{
    /// <summary>
    /// The launcher exe's folder, so files sit next to the exe whatever the working directory
    /// (the process path would be the runtime's own binary where one runs the exe).
    /// </summary>
    public static readonly string Root = AppContext.BaseDirectory;

    public static string GameExe => Path.Combine(Root, "svr07.exe");
    public static string GameExeV3 => Path.Combine(Root, "svr07_v3.exe");
    public static string Assets => Path.Combine(Root, "assets");
    public static string Toml => Path.Combine(Root, "svr07.toml");
    public static string Mods => Path.Combine(Root, "mods");
    public static string UserData => Path.Combine(Root, "userdata");
    public static string Backups => Path.Combine(Root, "save-backups");
    public static string Config => Path.Combine(Root, "launcher.json");
    public static string Logs => Path.Combine(Root, "logs");
    /// <summary>Left behind by an import that did not finish.</summary>
    public static string ImportUnfinished => Path.Combine(Root, "import-unfinished.txt");

    /// <summary>
    /// Both the game exe and the imported default.xex must exist; the v3 exe is optional.
    /// </summary>
    public static bool IsInstalled => File.Exists(GameExe) && File.Exists(Path.Combine(Assets, "default.xex"));
}
