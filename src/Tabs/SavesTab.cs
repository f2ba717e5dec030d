using SVR07Launcher.Dock;

namespace SVR07Launcher.Tabs;

/// <summary>
/// Backs up the game's saves (userdata/) into save-backups/, one folder a backup named by date and
/// time.
/// </summary>
public class SavesTab : ILauncherTab
{
    private readonly Panel root;
    private readonly DarkList backups;
    private readonly Label info;

    public string Title => "Saves";
    public Control View => root;

    public SavesTab()
    {
        root = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        var col = Ui.Column();
        col.Controls.Add(Ui.Text("Your saves are in the userdata folder. A backup copies the whole folder.", maxw: 560));
        var row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, BackColor = Theme.Bg };
        row.Controls.Add(Ui.Primary(Ui.Btn("Back up now", (_, _) => BackUpAsked(), 130)));
        row.Controls.Add(Ui.Btn("Open backups folder", (_, _) => Ui.OpenFolder(Paths.Backups), 160));
        col.Controls.Add(row);
        info = Ui.Text("", maxw: 560);
        col.Controls.Add(info);
        col.Controls.Add(Ui.Head("Backups, newest first"));
        backups = new DarkList { Width = Theme.S(420), Height = Theme.S(220) };
        col.Controls.Add(backups);
        root.Controls.Add(col);
    }

    public void OnShown()
    {
        backups.Items.Clear();
        if (Directory.Exists(Paths.Backups))
            foreach (var d in Directory.GetDirectories(Paths.Backups).Select(Path.GetFileName).OrderByDescending(n => n))
                backups.Items.Add(d);
    }

    void BackUpAsked()
    {
        if (!Directory.Exists(Paths.UserData) || !Directory.EnumerateFileSystemEntries(Paths.UserData).Any())
        {
            info.Text = "There are no saves to back up yet.";
            return;
        }
        if (DarkBox.Show("Back up your saves now?\n\nShader cache and mods are not copied.", "SVR07 Launcher",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try
        {
            info.Text = "Backed up to " + BackUp();
        }
        catch (Exception ex)
        {
            info.Text = "The backup failed: " + ex.Message;
        }
        OnShown();
    }

    /// <summary>Copies userdata, subfolders included, into a new dated folder; returns its path.</summary>
    public static string BackUp()
    {
        string dest = Path.Combine(Paths.Backups, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
        string from = Path.GetFullPath(Paths.UserData).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(dest);
        foreach (var d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(dest, d.Substring(from.Length)));
        foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(f, Path.Combine(dest, f.Substring(from.Length)), true);
        return dest;
    }
}
