/*
 * Builds and shows the error dialog for two failures: a shader cache build that did not succeed,
 * and a game that exited with a renderer error. GameText fills in what failed, the GPU name and
 * the feature level from the key-value report that NativeRenderer.ReadError parses, with a default
 * for each missing key. Both Show methods return the dialog result, and Retry stands for the
 * Rebuild shader cache button. The caller uses Retry to rebuild the cache and start the game
 * again. The other action buttons carry handlers that open a driver page, the report page or the
 * log.
 */
using System.Diagnostics;
using SVR07Launcher.Tabs;

namespace SVR07Launcher;

public static class RendererError
{
    public const string Caption = "SVR07 Launcher - the game can't start";
    public static string ReportUrl => "https://recomp-project.example/issues/new";

    public static string CacheText(ShaderCache.Result r) =>
        "The shader cache could not be built, so the game was not started.\n\n" +
        $"What failed: {r.Message}\nLog: {NativeRenderer.LogFile}\n\n" +
        "What to do:\n" +
        "  1. Press Rebuild shader cache to try again.\n" +
        "  2. If it fails again: check the game files (Setup tab), that the game folder can be written to (not inside Program Files), and that antivirus didn't remove XenosRecomp.exe or svr07_prelink.exe.\n" +
        "  3. Still failing? Report it with the log file.";

    public static string GameText(int code, IReadOnlyDictionary<string, string> e)
    {
        // A "what" entry in the report wins. Otherwise the exit code picks the text: 4 means the
        // cache is missing, and any other code gets the device text. For example, code 3 with no
        // "what" key gives "the Direct3D 12 device could not be created".
        string what = e.GetValueOrDefault("what") ?? (code == NativeRenderer.CacheMissingExitCode
            ? "the shader cache is missing" : "the Direct3D 12 device could not be created");
        string gpu = e.GetValueOrDefault("gpu") ?? "unknown";
        string fl = e.GetValueOrDefault("feature_level") ?? "unknown";
        return "The game's renderer could not start, so the game closed.\n\n" +
               $"What failed: {what} (exit code {code})\n" +
               $"Graphics card: {gpu}\nDirect3D 12 feature level: {fl} (12_0 or newer is needed)\n" +
               $"Details: {NativeRenderer.ErrorFile}\n\n" +
               "What to do:\n" +
               "  1. Update your graphics driver (Update GPU driver opens your card maker's page), then press Play again.\n" +
               "  2. Laptop with two graphics cards: add svr07_native_adapter = \"part of the card's name\" to svr07.toml.\n" +
               "  3. Rebuild shader cache rebuilds it and starts the game again.\n" +
               "  4. Still failing? Report it with native-error.txt and the log.";
    }

    /// <summary>
    /// Logs the failure before showing it, so the message is recorded even in test mode.
    /// </summary>
    public static DialogResult ShowCacheFailure(ShaderCache.Result r)
    {
        NativeRenderer.Log("error dialog: shader cache build failed: " + r.Message);
        return Show(CacheText(r), null, NativeRenderer.LogFile);
    }

    /// <summary>
    /// Show log points at the error report when it still exists and falls back to the launcher log
    /// otherwise.
    /// </summary>
    public static DialogResult ShowGameFailure(int code)
    {
        var err = NativeRenderer.ReadError();
        return Show(GameText(code, err), err.GetValueOrDefault("gpu"),
            File.Exists(NativeRenderer.ErrorFile) ? NativeRenderer.ErrorFile : NativeRenderer.LogFile);
    }

    /// <summary>
    /// SVR07_TEST_NO_DIALOG=1 logs the text instead of opening the dialog.
    /// </summary>
    private static DialogResult Show(string text, string? gpu, string? logFile)
    {
        // Returns Cancel in test mode, so callers take the Close path and never rebuild or
        // relaunch.
        if (Environment.GetEnvironmentVariable("SVR07_TEST_NO_DIALOG") == "1")
        {
            NativeRenderer.Log("error dialog (test, not shown): " + text.Replace("\n", " | "));
            return DialogResult.Cancel;
        }
        return DarkBox.Show(text, Caption, MessageBoxIcon.Error, Buttons(gpu, logFile));
    }

    /// <summary>
    /// Dark buttons in place of stock MessageBox.Show's system buttons. Retry is the
    /// rebuild action.
    /// </summary>
    public static DarkBox.BoxButton[] Buttons(string? gpu, string? logFile) => new DarkBox.BoxButton[]
    {
        new("Rebuild shader cache", DialogResult.Retry, null),
        new("Update GPU driver", DialogResult.None, () => Open(DriverUrl(gpu))),
        new("Report a problem", DialogResult.None, () => Open(ReportUrl)),
        new("Show log", DialogResult.None, () => ShowFile(logFile)),
        new("Close", DialogResult.Cancel, null),
    };

    /// <summary>
    /// The GPU name is searched case-insensitively, one card maker at a time, and the first match
    /// picks that maker's driver page. A null or unrecognised name falls back to the Windows Update
    /// settings page.
    /// </summary>
    public static string DriverUrl(string? gpu)
    {
        string g = gpu ?? "";
        if (g.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase) ||
            g.Contains("GeForce", StringComparison.OrdinalIgnoreCase))
            return "https://www.nvidia.com/en-us/drivers/";
        if (g.Contains("AMD", StringComparison.OrdinalIgnoreCase) ||
            g.Contains("Radeon", StringComparison.OrdinalIgnoreCase))
            return "https://www.amd.com/en/support/download/drivers.html";
        if (g.Contains("Intel", StringComparison.OrdinalIgnoreCase))
            return "https://www.intel.com/content/www/us/en/support/detect.html";
        return "ms-settings:windowsupdate";
    }

    /// <summary>
    /// UseShellExecute lets the shell hand web and ms-settings URIs to their default handler,
    /// instead of trying to run the string as a program.
    /// </summary>
    private static void Open(string url) =>
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    /// <summary>
    /// The /select, switch opens Explorer with the file highlighted. A null or missing path opens
    /// the game folder instead.
    /// </summary>
    private static void ShowFile(string? path)
    {
        if (path != null && File.Exists(path))
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
        else
            Ui.OpenFolder(Paths.Root);
    }
}
