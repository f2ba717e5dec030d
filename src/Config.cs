using System.Text.Json;

namespace SVR07Launcher;

/// <summary>
/// Launcher-only settings, deliberately kept apart from the game's own .toml file.
/// </summary>
public class Config
{
    public string ActivePack { get; set; } = "";
    public bool SkipLauncher { get; set; } = false;

    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = true };

    /// <summary>
    /// Returns defaults when the file is missing, unreadable or malformed, and also when it
    /// deserializes to null.
    /// </summary>
    public static Config Load()
    {
        try
        {
            return JsonSerializer.Deserialize<Config>(File.ReadAllText(Paths.Config)) ?? new();
        }
        catch
        {
            return new();
        }
    }

    /// <summary>
    /// Overwrites launcher.json whole; exceptions from the write reach the caller.
    /// </summary>
    public void Save() => File.WriteAllText(Paths.Config, JsonSerializer.Serialize(this, Opts));
}
