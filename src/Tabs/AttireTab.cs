/*
 * Edits a list of (superstar id, attire slot, look folder) picks and stores them under the
 * attire_picks key. OnShown rebuilds the looks from the active pack's attire subfolders that hold
 * ch.pac, and parses the stored string into the in-memory list. SetPick and Remove change only
 * that list and redraw it; nothing is saved until Apply joins it back into the same
 * "sid:slot=look" form. Preview loads the selected look's front and back pictures.
 */
namespace SVR07Launcher.Tabs;

using SVR07Launcher.Dock;

/// <summary>
/// Per-slot attire picks, written to the config key the plugin reads
/// (attire_picks = "sid:slot=folder, ..."). Looks are the folders in the active pack's attire dir.
/// </summary>
public class AttireTab : ILauncherTab
{
    private readonly Panel root;
    private readonly DarkList picks, looks;
    private readonly NumericUpDown id;
    private readonly DarkCombo attire;
    private readonly PictureBox front, back;
    private readonly Label info;
    /// <summary>
    /// The list order is the display order: Remove uses the list box index directly, so Refresh
    /// must run after every change.
    /// </summary>
    private readonly List<(int sid, int slot, string look)> list = new();
    /// <summary>
    /// Parallel to the looks items, index for index; SetPick and Preview read it with
    /// looks.SelectedIndex.
    /// </summary>
    private List<string> lookNames = new();

    public string Title => "Attire";
    public Control View => root;

    public AttireTab()
    {
        root = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };

        picks = new DarkList { Width = Theme.S(420), Height = Theme.S(120) };
        id = new NumericUpDown { Minimum = 0, Maximum = 999, Width = Theme.S(70), BackColor = Theme.Surface, ForeColor = Theme.Ink };
        id.BorderStyle = BorderStyle.FixedSingle;
        // The combo index 0 to 3 becomes slot 1 to 4 in SetPick.
        attire = Ui.Combo("1", "2", "3", "4");
        looks = new DarkList { Width = Theme.S(220), Height = Theme.S(190) };
        front = new PictureBox { Width = Theme.S(140), Height = Theme.S(190), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, BackColor = Theme.Surface, Margin = new Padding(Theme.S(10), 0, 0, 0) };
        back = new PictureBox { Width = Theme.S(140), Height = Theme.S(190), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, BackColor = Theme.Surface, Margin = new Padding(Theme.S(10), 0, 0, 0) };
        info = Ui.Text("", maxw: 560);

        var col = Ui.Column();
        col.Controls.Add(Ui.Text("Pick an alternate look for a superstar's attire slot. Superstar id (see the pack's roster list), attire 1-4, then a look from the pack's attire folder.", maxw: 560));
        var row1 = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, Margin = new Padding(0), BackColor = Theme.Bg };
        row1.Controls.Add(new DimLabel { Text = "Superstar id", AutoSize = true, Margin = new Padding(0, Theme.S(10), Theme.S(6), 0), ForeColor = Theme.Ink });
        row1.Controls.Add(id);
        row1.Controls.Add(new DimLabel { Text = "Attire", AutoSize = true, Margin = new Padding(Theme.S(14), Theme.S(10), Theme.S(6), 0), ForeColor = Theme.Ink });
        attire.Width = Theme.S(60); row1.Controls.Add(attire);
        row1.Controls.Add(Ui.AutoBtn("Set pick", (_, _) => SetPick()));
        col.Controls.Add(row1);
        var row2 = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = false, Margin = new Padding(0), BackColor = Theme.Bg };
        row2.Controls.AddRange(new Control[] { looks, front, back });
        col.Controls.Add(Ui.Head("Looks available"));
        col.Controls.Add(row2);
        col.Controls.Add(Ui.Head("Your picks"));
        col.Controls.Add(picks);
        var bottom = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, BackColor = Theme.Bg };
        bottom.Controls.Add(Ui.Btn("Remove selected", (_, _) => Remove(), 130));
        bottom.Controls.Add(Ui.Primary(Ui.Btn("Apply", (_, _) => Apply(), 90)));
        // Without an active pack the button opens the attire folder under Paths.Mods instead.
        bottom.Controls.Add(Ui.Btn("Open attire folder", (_, _) => Ui.OpenFolder(AttireDir() ?? Path.Combine(Paths.Mods, "attire")), 130));
        col.Controls.Add(bottom);
        col.Controls.Add(info);
        looks.SelectedIndexChanged += (_, _) => Preview();
        root.Controls.Add(col);
    }

    static string? AttireDir()
    {
        // Null when ModsTab reports no active pack.
        string? pack = ModsTab.ActivePackPath();
        return pack is null ? null : Path.Combine(pack, "attire");
    }

    public void OnShown()
    {
        string? dir = AttireDir();
        // Only subfolders holding ch.pac count as looks, sorted by name; a missing directory or no
        // active pack gives an empty list.
        lookNames = dir is not null && Directory.Exists(dir)
            ? Directory.GetDirectories(dir).Where(x => File.Exists(Path.Combine(x, "ch.pac"))).Select(Path.GetFileName).OrderBy(n => n).ToList()
            : new();
        looks.Items.Clear();
        foreach (var l in lookNames) looks.Items.Add(l);
        // Selecting the first look raises SelectedIndexChanged, which fills the preview.
        if (lookNames.Count > 0) looks.SelectedIndex = 0;

        list.Clear();
        // Commas and semicolons both separate entries, which are trimmed with empties dropped;
        // "5:2=red; 7:1 = blue" gives (5, 2, red) and (7, 1, blue).
        foreach (string pair in (new Toml().GetString("attire_picks") ?? "").Replace(';', ',').Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            int eq = pair.IndexOf('=');
            // eq > 0 rules out entries with no '=' or an empty key; those, and keys that are not
            // two integers, are skipped without a message, while duplicates are kept as read.
            string[] key = eq > 0 ? pair[..eq].Split(':') : Array.Empty<string>();
            if (key.Length == 2 && int.TryParse(key[0], out int sid) && int.TryParse(key[1], out int slot))
                list.Add((sid, slot, pair[(eq + 1)..].Trim()));
        }
        Refresh();
        info.Text = ModsTab.ActivePackPath() is null ? "No mod pack active (Mods tab)." :
                    lookNames.Count == 0 ? "This pack has no attire\\<look>\\ch.pac folders yet." : "";
    }

    void Refresh()
    {
        picks.Items.Clear();
        foreach (var (sid, slot, look) in list) picks.Items.Add($"superstar {sid}, attire {slot}  =  {look}");
    }

    void Preview()
    {
        // Clear both first so a missing or unreadable image leaves an empty box rather than the
        // previous look's picture; the previous pictures are disposed as they are dropped.
        front.Image?.Dispose();
        back.Image?.Dispose();
        front.Image = back.Image = null;
        if (looks.SelectedIndex < 0) return;
        string? dir = AttireDir();
        if (dir is null) return;
        // The index is valid because lookNames and the looks items are filled together in OnShown.
        string folder = lookNames[looks.SelectedIndex];
        front.Image = Thumb(Path.Combine(dir, folder, "front.jpg"));
        back.Image = Thumb(Path.Combine(dir, folder, "back.jpg"));
    }

    /// <summary>
    /// The decoded image is copied into a new Bitmap so the stream can be closed at once; a missing
    /// file or any read or decode failure gives null and an empty box.
    /// </summary>
    static Image? Thumb(string path)
    {
        if (!File.Exists(path)) return null;
        try
        {
            using var fs = File.OpenRead(path);
            using var img = Image.FromStream(fs);
            return new Bitmap(img);
        }
        catch
        {
            return null;
        }
    }

    void SetPick()
    {
        if (looks.SelectedIndex < 0) { info.Text = "Select a look first."; return; }
        int sid = (int)id.Value, slot = attire.SelectedIndex + 1;
        // One pick per superstar and slot: an existing pick is replaced, and the new one goes to
        // the end.
        list.RemoveAll(p => p.sid == sid && p.slot == slot);
        list.Add((sid, slot, lookNames[looks.SelectedIndex]));
        Refresh();
        info.Text = "Press Apply to save.";
    }

    void Remove()
    {
        if (picks.SelectedIndex < 0) return;
        list.RemoveAt(picks.SelectedIndex);
        Refresh();
        info.Text = "Press Apply to save.";
    }

    void Apply()
    {
        var toml = new Toml();
        // With picks (5, 2, red) and (7, 1, blue) this writes "5:2=red, 7:1=blue", the form
        // OnShown parses back; an empty list writes an empty string.
        toml.SetString("attire_picks", string.Join(", ", list.Select(p => $"{p.sid}:{p.slot}={p.look}")));
        toml.Save();
        info.Text = $"Saved {list.Count} pick(s). Restart the game to use them.";
    }
}
