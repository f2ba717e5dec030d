namespace SVR07Launcher.Tabs;

/// <summary>A page of the launcher window.</summary>
public interface ILauncherTab
{
    string Title { get; }
    Control View { get; }
    /// <summary>Called each time the page is selected, to reload what it shows.</summary>
    void OnShown();
}
