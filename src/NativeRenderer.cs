using System.Text;

namespace SVR07Launcher;

public static class NativeRenderer
{
    public const int DeviceFailedExitCode = 3;
    public const string NativeArg = "--svr07_renderer=native";

    /// <summary>The exact ASCII string the game prints when its Direct3D 12 renderer starts.</summary>
    private static readonly byte[] Marker = Encoding.ASCII.GetBytes("native: renderer on (");
    /// <summary>
    /// Keyed by full path, case-insensitive as Windows paths are; the value pairs the size:ticks
    /// stamp with the scan result.
    /// </summary>
    private static readonly Dictionary<string, (string stamp, bool had)> scanned =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// true when a game binary was built with the Direct3D 12 renderer, vetted by
    /// scanning the file for the renderer-on marker in 4 MB sections. Cached per file
    /// and keyed on size plus timestamp.
    /// </summary>
    public static bool AvailableIn(string exe)
    {
        try
        {
            var fi = new FileInfo(exe);
            if (!fi.Exists) return false;
            var stamp = $"{fi.Length}:{fi.LastWriteTimeUtc.Ticks}";
            // The lock covers the scan too, so two callers never scan the same file at once.
            lock (scanned)
            {
                // A changed size or write time invalidates the entry and forces a rescan.
                if (scanned.TryGetValue(fi.FullName, out var hit) && hit.stamp == stamp)
                    return hit.had;
                var had = ExeHasMarker(fi.FullName);
                scanned[fi.FullName] = (stamp, had);
                return had;
            }
        }
        catch
        {
            return false;
        }
    }

    public static bool Available => AvailableIn(Cpu.GameExeForThisCpu());

    /// <summary>4 MB sections with the marker length minus one of overlap, so a hit
    /// across a boundary is still found.</summary>
    public static bool ExeHasMarker(string exe)
    {
        using var fs = new FileStream(exe, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536);
        var buf = new byte[1024 * 1024 * 4];
        int carry = 0, n;
        // Each read fills the buffer after the carried tail, so the search window is carry + n
        // bytes.
        while ((n = fs.Read(buf, carry, buf.Length - carry)) > 0)
        {
            int len = carry + n;
            if (buf.AsSpan(0, len).IndexOf(Marker) >= 0) return true;
            // Keeps Marker.Length - 1 bytes, too few for a full match, so no hit is counted twice;
            // with a 21-byte marker, 20 bytes carry over.
            carry = Math.Min(Marker.Length - 1, len);
            Array.Copy(buf, len - carry, buf, 0, carry);
        }
        return false;
    }

    /// <summary>
    /// The native renderer's failure report.
    /// </summary>
    public static string ErrorFile => Path.Combine(Paths.Root, "native-error.txt");

    public static void ClearError()
    {
        // A missing or locked report is ignored so a stale one never blocks a start.
        try { File.Delete(ErrorFile); } catch { }
    }

    /// <summary>
    /// Parses "key: value" lines; the key is before the first colon, so values may contain colons.
    /// Lines with no key are skipped, later keys win, and a missing file gives an empty map.
    /// </summary>
    public static Dictionary<string, string> ReadError()
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (var line in File.ReadAllLines(ErrorFile))
            {
                int i = line.IndexOf(':');
                if (i > 0) map[line[..i].Trim()] = line[(i + 1)..].Trim();
            }
        }
        catch { }
        return map;
    }

    /// <summary>
    /// Makes sure the shader cache is present; returns the failed result, or null
    /// when the cache is ready.
    /// </summary>
    public static ShaderCache.Result? PrepareCache(IProgress<string>? progress = null,
                                                    CancellationToken ct = default)
    {
        var cache = ShaderCache.EnsurePresent(Paths.Assets, progress, ct);
        return cache.Ok ? null : cache;
    }

    public const int CacheMissingExitCode = 4;

    /// <summary>
    /// Writes svr07_renderer = "native" into svr07.toml if it still says "emulated";
    /// anything else is respected.
    /// </summary>
    public static void FixOldRendererSetting()
    {
        try
        {
            if (!File.Exists(Paths.Toml)) return;
            var lines = File.ReadAllLines(Paths.Toml);
            bool changed = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string t = lines[i].TrimStart();
                // Commented lines and other keys are left alone; a key that only starts with
                // svr07_renderer is rejected by the '=' check below.
                if (t.StartsWith('#') || !t.StartsWith("svr07_renderer", StringComparison.Ordinal)) continue;
                string rest = t["svr07_renderer".Length..].TrimStart();
                if (!rest.StartsWith('=')) continue;
                // Only the value side is searched, so "emulated" in the key text cannot trigger
                // it.
                if (!rest[1..].Contains("emulated", StringComparison.OrdinalIgnoreCase)) continue;
                // The whole line is replaced, dropping indentation and any trailing comment.
                lines[i] = "svr07_renderer = \"native\"";
                changed = true;
            }
            if (!changed) return; // never rewrite the file when nothing needs it
            File.WriteAllLines(Paths.Toml, lines);
            Log("svr07.toml: old svr07_renderer = \"emulated\" set back to \"native\"");
        }
        catch (Exception ex)
        {
            Log("could not fix svr07_renderer in svr07.toml: " + ex.Message);
        }
    }

    public static string LogFile => Path.Combine(Paths.Logs, "launcher-native.log");

    /// <summary>
    /// Logging never throws; failures to create or append are swallowed.
    /// </summary>
    internal static void Log(string line)
    {
        try
        {
            Directory.CreateDirectory(Paths.Logs);
            File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
        }
        catch { }
    }
}
