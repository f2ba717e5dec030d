/*
 * Exposes the launcher version; Installed returns that same string.
 */
namespace SVR07Launcher;

public static class AppVersion
{
    public const string Launcher = "0.1.0";
    public static string Installed => Launcher;
}
