/*
 * Main launcher window. It builds the six tabs in a fixed order and registers each with the
 * NavHost under its title and a glyph. It calls a tab's OnShown whenever the selection changes.
 * The starting tab is picked in the Shown handler, once the window exists: the settings flag wins,
 * then a matching startTab title, else the first tab. Preview mode keeps the initial tab and shows
 * the window without activating it.
 */
using SVR07Launcher.Tabs;

namespace SVR07Launcher;

internal class MainForm : Form
{
    private readonly List<ILauncherTab> tabs = new();
    private readonly NavHost nav = new();
    private readonly bool preview;

    protected override bool ShowWithoutActivation => preview;

    internal NavHost Nav => nav;
    internal IReadOnlyList<ILauncherTab> Tabs => tabs;

    /// <summary>
    /// When startOnSettings is true, startTab is ignored.
    /// </summary>
    public MainForm(bool startOnSettings, string? startTab = null, bool preview = false)
    {
        this.preview = preview;
        Text = "WWE SmackDown vs. Raw 2007 Recomp - Launcher " + AppVersion.Launcher;
        AutoScaleMode = AutoScaleMode.None; // physical px; sizes are scaled by hand
        Theme.DarkWindow(this);
        try
        {
            using var ico = typeof(MainForm).Assembly.GetManifestResourceStream("Art.app.ico");
            if (ico != null) Icon = new Icon(ico);
        }
        catch { }
        ClientSize = new Size(Theme.S(940), Theme.S(680));
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = SizeFromClientSize(new Size(Theme.S(780), Theme.S(540)));

        // The order matters: the Shown handler selects index 1 for settings, so SettingsTab must
        // stay second.
        tabs.AddRange(new ILauncherTab[] { new PlayTab(), new SettingsTab(), new ModsTab(), new AttireTab(), new SavesTab(), new SetupTab() });

        foreach (var t in tabs)
            nav.Add(t.Title, Glyph(t.Title), t.View, t is not PlayTab);
        // nav indexes match tabs because every entry was added in the same order.
        nav.SelectedIndexChanged += (_, _) => tabs[nav.SelectedIndex].OnShown();

        Controls.Add(nav);
        Theme.DarkScroll(this);

        Shown += (_, _) =>
        {
            if (preview) return; // preview keeps the initial tab
            if (startOnSettings) { nav.SelectedIndex = 1; return; }
            // --tab selects a tab by title; anything else opens the first tab
            int i = tabs.FindIndex(t => t.Title.Equals(startTab, StringComparison.OrdinalIgnoreCase));
            nav.SelectedIndex = i >= 0 ? i : 0;
        };
    }

    /// <summary>
    /// Titles are matched exactly and case-sensitively, and any other title gets the fallback
    /// glyph.
    /// </summary>
    private static string Glyph(string title) => title switch
    {
        "Play" => "\uE768", "Settings" => "\uE713",
        "Mods" => "\uE74C", "Attire" => "\uE7EE",
        "Saves" => "\uE74E", "Setup" => "\uE90F",
        _ => "\uE700"
    };

    /// <summary>
    /// Returning true consumes the key, so the focused control never sees Ctrl+Tab. Both
    /// combinations are checked before falling through to the default handling.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == (Keys.Control | Keys.Tab)) { nav.Next(1); return true; }
        if (keyData == (Keys.Control | Keys.Shift | Keys.Tab)) { nav.Next(-1); return true; }
        return base.ProcessCmdKey(ref msg, keyData);
    }
}
