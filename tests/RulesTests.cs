/*
 * Checks helpers the launcher relies on before it starts the game: finding the renderer marker in
 * the exe, setting an old renderer value in svr07.toml back to native, and loading the launcher
 * config when its JSON is broken.
 */
using System.Text;
using SVR07Launcher;

namespace SVR07Launcher.Tests;

/// <summary>The helpers the start of the game rests on.</summary>
public class RulesTests
{
    [Fact]
    public void Marker_is_found_across_the_4_MB_read_boundary_and_not_when_absent()
    {
        string exe = Path.Combine(Path.GetTempPath(), "svr07-marker.exe");
        var bytes = new byte[5 * 1024 * 1024];
        var marker = Encoding.ASCII.GetBytes("native: renderer on (");
        // The marker starts 10 bytes before the 4 MiB mark, so it straddles the boundary between
        // the first and second 4 MB reads.
        Array.Copy(marker, 0, bytes, 4 * 1024 * 1024 - 10, marker.Length);
        File.WriteAllBytes(exe, bytes);
        Assert.True(NativeRenderer.ExeHasMarker(exe));
        // Zeroing the marker's first byte removes its only copy, so the search must fail.
        bytes[4 * 1024 * 1024 - 10] = 0;
        File.WriteAllBytes(exe, bytes);
        Assert.False(NativeRenderer.ExeHasMarker(exe));
        File.Delete(exe);
    }

    [Fact]
    public void Old_emulated_renderer_setting_is_set_back_to_native_and_nothing_else()
    {
        Game.Reset();
        // The file holds a commented-out setting, an indented capitalized one with a trailing
        // comment, and a different key that shares the prefix.
        File.WriteAllLines(Paths.Toml, new[]
        {
            "# svr07_renderer = \"emulated\"",
            "  svr07_renderer = \"Emulated\" # old",
            "svr07_renderer_mode = \"emulated\"",
        });
        NativeRenderer.FixOldRendererSetting();
        // Only the real key line is rewritten, matched regardless of case, and it loses its indent
        // and trailing comment; the other two lines stay unchanged.
        Assert.Equal(new[]
        {
            "# svr07_renderer = \"emulated\"",
            "svr07_renderer = \"native\"",
            "svr07_renderer_mode = \"emulated\"",
        }, File.ReadAllLines(Paths.Toml));
    }

    [Fact]
    public void Malformed_launcher_json_gives_the_defaults()
    {
        Game.Reset();
        // Truncated JSON must give the defaults instead of an exception.
        File.WriteAllText(Paths.Config, "{ \"SkipLauncher\": tru");
        var c = Config.Load();
        Assert.False(c.SkipLauncher);
        Assert.Equal("", c.ActivePack);
    }
}
