using System.Diagnostics;
using SVR07Launcher;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SVR07Launcher.Tests;

/// <summary>
/// The test output folder is the game folder (Paths.Root): the launcher, the stand-in game and
/// its tools are built into it. Each test starts from a folder without the user's files.
/// </summary>
internal static class Game
{
    public static string Xex => Path.Combine(Paths.Assets, "default.xex");

    public static void Reset(bool installed = true)
    {
        foreach (var d in new[] { Paths.Assets, Paths.Mods, Paths.UserData, Paths.Backups, Paths.Logs, ShaderCache.Dir })
            if (Directory.Exists(d)) Directory.Delete(d, true);
        foreach (var f in new[] { Paths.Toml, Paths.Config, NativeRenderer.ErrorFile })
            File.Delete(f);
        if (!installed) return;
        Directory.CreateDirectory(Paths.Assets);
        File.WriteAllText(Xex, "game code");
    }

    /// <summary>Runs the launcher as a user starts it and returns its exit code.</summary>
    public static int Run(string args, params (string, string)[] env)
    {
        string exe = Path.Combine(Paths.Root, "SVR07Launcher.exe");
        bool mono = Type.GetType("Mono.Runtime") != null;
        var psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? $"\"{exe}\" {args}" : args) { UseShellExecute = false, WorkingDirectory = Paths.Root };
        foreach (var (k, v) in env) psi.EnvironmentVariables[k] = v;
        using var p = Process.Start(psi)!;
        if (!p.WaitForExit(180_000)) { p.Kill(); throw new TimeoutException("launcher " + args); }
        return p.ExitCode;
    }

    public static string Log => File.Exists(NativeRenderer.LogFile) ? File.ReadAllText(NativeRenderer.LogFile) : "";

    public static IEnumerable<Control> All(Control c) =>
        c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

    public static void Click(Control view, string text) => All(view).OfType<Button>().Single(b => b.Text == text).PerformClick();
}
