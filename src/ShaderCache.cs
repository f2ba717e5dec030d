using System.Diagnostics;

namespace SVR07Launcher;

/// <summary>
/// The native renderer's shader cache, made from the user's own game files by the game's shader
/// tools: XenosRecomp.exe translates the shaders, svr07_prelink.exe links them into the cache.
/// </summary>
public static class ShaderCache
{
    /// <summary>Built is true when this call made the cache anew.</summary>
    public sealed record Result(bool Ok, string Message, bool Built);

    public static string Dir => Path.Combine(Paths.Root, "shader-cache");
    private static string Shaders => Path.Combine(Dir, "shaders.bin");
    public static string CacheFile => Path.Combine(Dir, "cache.bin");
    private static string StampFile => Path.Combine(Dir, "stamp.txt");

    /// <summary>The cache exists and was built from the default.xex and game exe that are there now.</summary>
    public static bool Current =>
        File.Exists(CacheFile) && File.Exists(StampFile) && File.ReadAllText(StampFile) == Stamp(Paths.Assets);

    private static string Stamp(string assets) => string.Join("\n",
        new[] { Path.Combine(assets, "default.xex"), Cpu.GameExeForThisCpu() }.Select(f =>
        {
            var fi = new FileInfo(f);
            return fi.Exists ? $"{fi.FullName}:{fi.Length}:{fi.LastWriteTimeUtc.Ticks}" : f + ": missing";
        }));

    public static Result EnsurePresent(string assets, IProgress<string>? progress = null, CancellationToken ct = default) =>
        Current ? new(true, "The shader cache is current.", false) : Build(assets, progress, ct);

    /// <summary>
    /// Runs both tools in turn; a missing tool or a non-zero exit fails the build. Cancelling
    /// stops the running tool and throws OperationCanceledException.
    /// </summary>
    public static Result Build(string assets, IProgress<string>? progress = null, CancellationToken ct = default)
    {
        Directory.CreateDirectory(Dir);
        File.Delete(StampFile);
        foreach (var (tool, what, args) in new[]
        {
            ("XenosRecomp.exe", "translates the shaders", $"\"{assets}\" \"{Shaders}\""),
            ("svr07_prelink.exe", "links them into the cache", $"\"{Shaders}\" \"{CacheFile}\""),
        })
        {
            ct.ThrowIfCancellationRequested();
            string exe = Path.Combine(Paths.Root, tool), failed = $"{tool}, which {what}, is missing or failed.";
            NativeRenderer.Log($"shader cache: running {tool} {args}");
            progress?.Report($"Running {tool}...");
            if (!File.Exists(exe)) return Fail(failed);
            using var p = new Process
            {
                StartInfo = new ProcessStartInfo(exe, args)
                {
                    UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Paths.Root,
                    RedirectStandardOutput = true, RedirectStandardError = true,
                },
            };
            DataReceivedEventHandler line = (_, e) =>
            {
                if (e.Data is not { Length: > 0 } s) return;
                progress?.Report(s);
                NativeRenderer.Log($"{tool}: {s}");
            };
            p.OutputDataReceived += line;
            p.ErrorDataReceived += line;
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            using (ct.Register(() => { try { p.Kill(); } catch (InvalidOperationException) { } }))
                p.WaitForExit();
            ct.ThrowIfCancellationRequested();
            if (p.ExitCode != 0) return Fail($"{failed} (exit code {p.ExitCode})");
        }
        File.WriteAllText(StampFile, Stamp(assets));
        NativeRenderer.Log("shader cache: built");
        return new(true, "The shader cache was built.", true);
    }

    private static Result Fail(string message)
    {
        NativeRenderer.Log("shader cache: " + message);
        return new(false, message, false);
    }
}
