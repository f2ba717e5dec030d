/*
 * Runs the built launcher as its own process through Game.Run, with svr07.exe and the shader tools
 * beside it, and checks its exit codes and the log that Game.Log reads. A few tests call
 * ShaderCache and RendererError directly instead. Every test resets the shared game folder first,
 * and test parallelization is off for the assembly because all tests share that one folder.
 */
using SVR07Launcher;

namespace SVR07Launcher.Tests;

public class PlayTests
{
    [Fact]
    public void Play_without_the_window_exits_with_the_game_code()
    {
        Game.Reset();
        // With default.xex present and no svr07.toml, the launcher builds the shader cache, starts
        // the game with the native renderer argument and returns the game's 0.
        Assert.Equal(0, Game.Run("--play"));
        Assert.Contains("svr07.exe " + NativeRenderer.NativeArg, Game.Log);
        Assert.True(ShaderCache.Current);

        // The game's adapter name does not contain "Radeon", so svr07.exe fails with its no-device
        // code and the launcher is expected to pass that code on.
        File.WriteAllText(Paths.Toml, "svr07_native_adapter = \"Radeon\"\n");
        Assert.Equal(NativeRenderer.DeviceFailedExitCode, Game.Run("--play"));
        Assert.Contains("renderer error (see native-error.txt)", Game.Log);

        File.Delete(Paths.Toml);
        // The game treats a zero-length cache as missing, and the launcher is expected to start it
        // anyway rather than rebuild.
        File.WriteAllText(ShaderCache.CacheFile, "");
        Assert.Equal(NativeRenderer.CacheMissingExitCode, Game.Run("--play"));

        File.Delete(Path.Combine(Paths.Assets, "default.xex"));
        // Without default.xex the launcher exits 2 and logs why, before any game is started.
        Assert.Equal(2, Game.Run("--play"));
        Assert.Contains("--play: could not start: Game files are not installed.", Game.Log);
    }

    [Fact]
    public void Shader_cache_command_builds_only_when_asked_or_stale_and_fails_with_its_tool()
    {
        Game.Reset(installed: false);
        // With no game files, XenosRecomp exits 1 because default.xex is absent, and the launcher
        // reports that tool and its exit code.
        Assert.Equal(1, Game.Run("--shader-cache"));
        Assert.Contains("XenosRecomp.exe, which translates the shaders, is missing or failed. (exit code 1)", Game.Log);

        Game.Reset();
        Assert.Equal(0, Game.Run("--shader-cache"));
        Assert.Equal(0, Game.Run("--shader-cache"));
        Assert.Equal(0, Game.Run("--shader-cache --force"));
        // The first run builds, the second finds the cache current and skips, and --force builds
        // again, so two "built" lines are expected; the "\r" case covers log lines ending in CRLF
        // after splitting on "\n".
        Assert.Equal(2, Game.Log.Split('\n').Count(l => l.EndsWith("shader cache: built\r") || l.EndsWith("shader cache: built")));
        // The cache text carries one XenosRecomp line per game file, so default.xex's name appears
        // in it.
        Assert.Contains("default.xex", File.ReadAllText(ShaderCache.CacheFile));
    }

    [Fact]
    public void Cache_goes_stale_when_default_xex_changes()
    {
        Game.Reset();
        Assert.True(ShaderCache.Build(Paths.Assets).Built);
        Assert.True(ShaderCache.Current);
        // Changing default.xex's contents after a build is expected to make the cache stale.
        File.WriteAllText(Game.Xex, "updated game code");
        Assert.False(ShaderCache.Current);
    }

    [Fact]
    public void Skip_launcher_start_reports_a_renderer_failure()
    {
        Game.Reset();
        // SkipLauncher makes the launcher start the game without its window; the environment
        // variable makes the error dialog go to the log instead of the screen.
        File.WriteAllText(Paths.Config, "{\"SkipLauncher\": true}");
        File.WriteAllText(Paths.Toml, "svr07_native_adapter = \"Radeon\"\n");
        Assert.Equal(0, Game.Run("", ("SVR07_TEST_NO_DIALOG", "1")));
        Assert.Contains("error dialog (test, not shown): The game's renderer could not start", Game.Log);
        // The expected card name is the one the game writes into native-error.txt.
        Assert.Contains("Graphics card: Stand-in Direct3D 12 Adapter", Game.Log);
    }

    [Fact]
    public void Error_text_falls_back_on_the_exit_code_and_driver_links_go_in_order()
    {
        // An empty field map means there is no error file to read, so the text falls back on the
        // exit code alone.
        var none = new Dictionary<string, string>();
        Assert.Contains("What failed: the shader cache is missing (exit code 4)", RendererError.GameText(4, none));
        Assert.Contains("What failed: the Direct3D 12 device could not be created (exit code 3)", RendererError.GameText(3, none));
        Assert.Contains("Graphics card: unknown", RendererError.GameText(3, none));
        // A name that matches both vendors gets the NVIDIA link, so NVIDIA is checked before AMD.
        Assert.Contains("nvidia", RendererError.DriverUrl("AMD Radeon on NVIDIA GeForce"));
        Assert.Contains("amd.com", RendererError.DriverUrl("Radeon RX 6600"));
        Assert.Contains("intel.com", RendererError.DriverUrl("Intel(R) UHD"));
        Assert.Equal("ms-settings:windowsupdate", RendererError.DriverUrl(null));
    }
}
