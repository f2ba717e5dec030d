namespace SVR07Launcher;

/// <summary>
/// What newer .NET generates for WinForms start-up, in the part net48 has.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
