// Stand-in for the game, svr07.exe: no game runs here. It answers the launcher as the real game
// does: its file holds the native renderer's start marker, and with --svr07_renderer=native it
// needs a non-empty shader cache and a graphics adapter that svr07_native_adapter names, or it writes
// native-error.txt and exits 4 (no cache) or 3 (no device).
using System.Text;

string root = AppDomain.CurrentDomain.BaseDirectory;
const string Adapter = "Stand-in Direct3D 12 Adapter";
// The launcher finds the renderer by these bytes in the exe (a u8 literal is stored as ASCII).
var marker = Encoding.ASCII.GetString("native: renderer on ("u8.ToArray());

Directory.CreateDirectory(Path.Combine(root, "logs"));
void Log(string s) => File.AppendAllText(Path.Combine(root, "logs", "svr07.log"), $"{DateTime.Now:HH:mm:ss} {s}{Environment.NewLine}");

if (!args.Contains("--svr07_renderer=native"))
{
    Log("started with the emulated renderer");
    return 0;
}
string toml = Path.Combine(root, "svr07.toml");
string? wanted = File.Exists(toml)
    ? File.ReadLines(toml).Select(l => l.Trim()).TakeWhile(l => !l.StartsWith("[")).Where(l => l.StartsWith("svr07_native_adapter") && l.Contains('='))
        .Select(l => l.Substring(l.IndexOf('=') + 1).Trim().Trim('"')).FirstOrDefault()
    : null;

int Fail(int code, string what)
{
    File.WriteAllText(Path.Combine(root, "native-error.txt"),
        $"what: {what}\ngpu: {Adapter}\nfeature_level: 12_1\nlog: {Path.Combine(root, "logs", "svr07.log")}\n");
    Log("renderer failed: " + what);
    return code;
}

if (new FileInfo(Path.Combine(root, "shader-cache", "cache.bin")) is not { Exists: true, Length: > 0 })
    return Fail(4, "the shader cache is missing or empty");
if (!string.IsNullOrEmpty(wanted) && Adapter.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) < 0)
    return Fail(3, $"Direct3D 12 device creation failed: no graphics card matches svr07_native_adapter \"{wanted}\"");
Log(marker + Adapter + ")");
return 0;
