namespace SVR07Launcher.Tabs;

/// <summary>
/// The launcher's own setting (launcher.json) and the game setting the launcher tells users to
/// change (svr07.toml).
/// </summary>
public class SettingsTab : ILauncherTab
{
    private const string AdapterKey = "svr07_native_adapter";
    private readonly Panel root;
    private readonly CheckBox skip;
    private readonly TextBox adapter;
    private readonly Label info;

    public string Title => "Settings";
    public Control View => root;

    public SettingsTab()
    {
        root = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        var col = Ui.Column();
        col.Controls.Add(Ui.Head("Launcher"));
        skip = new CheckBox { Text = "Start the game without showing the launcher (hold Shift to see it)", AutoSize = true, ForeColor = Theme.Ink, Font = Theme.Body, Margin = new Padding(0, 0, 0, Theme.S(8)) };
        col.Controls.Add(skip);
        col.Controls.Add(Ui.Head("Graphics card"));
        col.Controls.Add(Ui.Text("Laptop with two graphics cards: part of the name of the card the game should use. Leave it empty to let the game choose.", maxw: 560));
        adapter = new TextBox { Width = Theme.S(360), BackColor = Theme.Surface, ForeColor = Theme.Ink, BorderStyle = BorderStyle.FixedSingle, Font = Theme.Body, Margin = new Padding(0, 0, 0, Theme.S(12)) };
        col.Controls.Add(adapter);
        col.Controls.Add(Ui.Primary(Ui.Btn("Save", (_, _) => Save(), 100)));
        info = Ui.Text("", maxw: 560);
        col.Controls.Add(info);
        root.Controls.Add(col);
    }

    public void OnShown()
    {
        skip.Checked = Config.Load().SkipLauncher;
        adapter.Text = new Toml().GetString(AdapterKey) ?? "";
    }

    /// <summary>An empty adapter name leaves the key out of svr07.toml.</summary>
    void Save()
    {
        try
        {
            var config = Config.Load();
            config.SkipLauncher = skip.Checked;
            config.Save();
            var toml = new Toml();
            string name = adapter.Text.Trim();
            if (name.Length > 0) toml.SetString(AdapterKey, name);
            else toml.Remove(AdapterKey);
            toml.Save();
            info.Text = $"Saved to {Paths.Config} and {Paths.Toml}.";
        }
        catch (Exception ex)
        {
            info.Text = "Could not save: " + ex.Message;
        }
    }
}
