using System.Diagnostics;
using System.Runtime.InteropServices;
using SVR07Launcher.Tabs;

namespace SVR07Launcher;

internal static class Program
{
    [DllImport("user32.dll", EntryPoint = "GetAsyncKeyState")]
    private static extern short GetAsyncKeyState(Keys vKey);

    [STAThread]
    private static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        int shotIdx = Array.IndexOf(args, "--screenshot-all");
        // Size is the second value after --screenshot-all and is used only when it parses as an
        // integer.
        int? shotSize = shotIdx >= 0 && shotIdx + 2 < args.Length && int.TryParse(args[shotIdx + 2], out int sz) ? sz : null;
        Theme.Init(shotSize);
        if (shotIdx >= 0 && shotIdx + 1 < args.Length)
            Environment.Exit(Shots.Run(args[shotIdx + 1], shotSize ?? 100));
        // Runs before any path that reads or writes svr07.toml.
        NativeRenderer.FixOldRendererSetting();
        // --shader-cache checks or rebuilds the cache and exits without a window.
        if (args.Contains("--shader-cache"))
            Environment.Exit(!(args.Contains("--force")
                    ? ShaderCache.Build(Paths.Assets)
                    : ShaderCache.EnsurePresent(Paths.Assets)).Ok ? 1 : 0);
        // --play starts the game without showing the launcher; the skip-launcher
        // setting does the same for the normal launcher icon. Holding Shift always
        // opens the launcher.
        if (args.Contains("--play"))
        {
            if (!PlayTab.Launch(m => NativeRenderer.Log("--play: could not start: " + m), false))
                Environment.Exit(2);
            Environment.Exit(WaitForNative(headless: true));
        }
        // Bit 0x8000 means the key is held right now.
        bool shift = (GetAsyncKeyState(Keys.ShiftKey) & 0x8000) != 0;
        // --settings, a missing install or Shift all bypass skip-launcher.
        if (!shift && !args.Contains("--settings") && Paths.IsInstalled && Config.Load().SkipLauncher)
        {
            if (PlayTab.Launch(m => DarkBox.Show("Could not start the game: " + m, "SVR07 Launcher",
                    MessageBoxButtons.OK, MessageBoxIcon.Error), true))
            {
                WaitForNative();
                return;
            }
            // game not started: fall through to the launcher
        }
        int tabIdx = Array.IndexOf(args, "--tab");
        Application.Run(new MainForm(args.Contains("--settings"),
            tabIdx >= 0 && tabIdx + 1 < args.Length ? args[tabIdx + 1] : null));
        // Covers a game started from the Play tab after the window closes.
        WaitForNative();
    }

    /// <summary>
    /// Waits for the started game to exit and returns its exit code. When it failed
    /// with a renderer error report on disk, shows the report and, on Rebuild,
    /// rebuilds the shader cache and starts the game again.
    /// </summary>
    private static int WaitForNative(bool headless = false)
    {
        Process? native;
        // Loops because a rebuild from the error dialog starts a new game process that must be
        // waited on too.
        while ((native = PlayTab.PendingNative) != null)
        {
            int code;
            try
            {
                native.WaitForExit();
                code = native.ExitCode;
            }
            catch
            {
                return 0;
            }
            NativeRenderer.Log($"game exited with 0x{code:X8}");
            // Only exit codes 3 and 4 with a report on disk lead to the dialog; anything else
            // returns the game's code unchanged.
            if ((code != NativeRenderer.DeviceFailedExitCode && code != NativeRenderer.CacheMissingExitCode)
                || !File.Exists(NativeRenderer.ErrorFile)) return code;
            if (headless)
            {
                NativeRenderer.Log("renderer error (see native-error.txt)");
                return code;
            }
            var result = RendererError.ShowGameFailure(code);
            if (result != DialogResult.Retry) return code;
            NativeRenderer.Log("Rebuild shader cache requested from the error dialog");
            var build = ShaderCache.Build(Paths.Assets);
            // A failed build ends here unless the user asks to retry, which relaunches anyway.
            if (!build.Ok && RendererError.ShowCacheFailure(build) != DialogResult.Retry) return code;
            if (!PlayTab.Launch(m => DarkBox.Show("Could not start the game: " + m, "SVR07 Launcher",
                    MessageBoxButtons.OK, MessageBoxIcon.Error), true)) return code;
        }
        return 0;
    }
}
