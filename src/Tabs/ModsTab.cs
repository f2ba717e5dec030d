using SVR07Launcher.Dock;

namespace SVR07Launcher.Tabs;

/// <summary>
/// Mod packs are the folders in mods/; the active one (launcher.json ActivePack) is the one the
/// game and the Attire page use.
/// </summary>
public class ModsTab : ILauncherTab
{
    private readonly Panel root;
    private readonly DarkList packs;
    private readonly Label info;
    private List<string> names = new();

    public string Title => "Mods";
    public Control View => root;

    public ModsTab()
    {
        root = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        var col = Ui.Column();
        col.Controls.Add(Ui.Text("Each folder in the mods folder is a mod pack. One pack is active at a time.", maxw: 560));
        col.Controls.Add(Ui.Head("Mod packs"));
        packs = new DarkList { Width = Theme.S(420), Height = Theme.S(200) };
        col.Controls.Add(packs);
        var row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, BackColor = Theme.Bg };
        row.Controls.Add(Ui.Primary(Ui.Btn("Make active", (_, _) => SetActive(packs.SelectedIndex < 0 ? null : names[packs.SelectedIndex]), 120)));
        row.Controls.Add(Ui.Btn("Turn packs off", (_, _) => SetActive(""), 130));
        row.Controls.Add(Ui.Btn("Open mods folder", (_, _) => Ui.OpenFolder(Paths.Mods), 140));
        col.Controls.Add(row);
        info = Ui.Text("", maxw: 560);
        col.Controls.Add(info);
        root.Controls.Add(col);
    }

    /// <summary>The active pack's folder; null when none is set or its folder is gone.</summary>
    public static string? ActivePackPath()
    {
        string pack = Config.Load().ActivePack;
        if (string.IsNullOrEmpty(pack)) return null;
        string dir = Path.Combine(Paths.Mods, pack);
        return Directory.Exists(dir) ? dir : null;
    }

    public void OnShown()
    {
        string active = Config.Load().ActivePack ?? "";
        names = Directory.Exists(Paths.Mods)
            ? Directory.GetDirectories(Paths.Mods).Select(Path.GetFileName).OrderBy(n => n).ToList()
            : new();
        packs.Items.Clear();
        foreach (var n in names) packs.Items.Add(n == active ? n + "   (active)" : n);
        info.Text = !Directory.Exists(Paths.Mods) ? $"There is no mods folder yet ({Paths.Mods})."
            : names.Count == 0 ? "The mods folder has no packs yet."
            : ActivePackPath() is null ? "No pack is active." : $"Active pack: {active}";
    }

    /// <summary>An empty name turns packs off.</summary>
    void SetActive(string? pack)
    {
        if (pack is null) { info.Text = "Select a pack first."; return; }
        var config = Config.Load();
        config.ActivePack = pack;
        config.Save();
        OnShown();
    }
}
