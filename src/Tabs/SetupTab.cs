using SVR07Launcher.Dock;

namespace SVR07Launcher.Tabs;

/// <summary>
/// Imports the game files from the user's own disc image, or writes them all again (repair).
/// </summary>
public class SetupTab : ILauncherTab
{
    private readonly Panel root;
    private readonly Label state, line;
    private readonly AccentBar bar;
    private readonly FlatButton import, repair, cancel;
    private CancellationTokenSource? cts;

    public string Title => "Setup";
    public Control View => root;

    public SetupTab()
    {
        root = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        var col = Ui.Column();
        col.Controls.Add(Ui.Head("Game files"));
        state = Ui.Text("", maxw: 560);
        col.Controls.Add(state);
        col.Controls.Add(Ui.Text("The game files come from your own disc image (.iso) of the Xbox 360 retail release.", maxw: 560));
        var row = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, BackColor = Theme.Bg };
        row.Controls.Add(import = Ui.Primary(Ui.Btn("Import disc image...", (_, _) => Run(false), 170)));
        row.Controls.Add(repair = Ui.Btn("Repair from disc image...", (_, _) => Run(true), 210));
        row.Controls.Add(cancel = Ui.Btn("Cancel", (_, _) => { cancel!.Enabled = false; cts?.Cancel(); }, 100));
        col.Controls.Add(row);
        bar = new AccentBar { Width = Theme.S(540), Height = Theme.S(14), Maximum = 1000 };
        col.Controls.Add(bar);
        line = Ui.Text("", maxw: 560);
        col.Controls.Add(line);
        root.Controls.Add(col);
        Busy(false);
    }

    public void OnShown()
    {
        state.Text = (Paths.IsInstalled ? $"Installed in {Paths.Assets}." : "The game files are not imported yet.")
            + (File.Exists(Paths.ImportUnfinished) ? " An import was not finished: import again to resume it." : "");
    }

    private void Busy(bool busy)
    {
        import.Enabled = repair.Enabled = !busy;
        cancel.Visible = cancel.Enabled = bar.Visible = busy;
        bar.Value = 0;
    }

    /// <summary>The importing state with a sample progress line, for screenshots; imports nothing.</summary>
    public void PreviewBusy()
    {
        Busy(true);
        bar.Value = 420;
        line.Text = "Copying movies/intro.wmv";
    }

    async void Run(bool repairAll)
    {
        using var dlg = new OpenFileDialog { Title = repairAll ? "Repair from disc image" : "Import disc image", Filter = "Disc images (*.iso)|*.iso|All files (*.*)|*.*" };
        if (dlg.ShowDialog(root.FindForm()) != DialogResult.OK) return;
        cts = new CancellationTokenSource();
        Busy(true);
        var progress = new Progress<(string, double)>(p => { line.Text = p.Item1; bar.Value = (int)(p.Item2 * 1000); });
        try
        {
            await Task.Run(() => Setup.ImportIso(dlg.FileName, progress, cts.Token, repairAll));
            line.Text = repairAll ? "The game files were repaired." : "The game files were imported.";
        }
        catch (InvalidDataException ex) { line.Text = ex.Message; }
        catch (OperationCanceledException) { line.Text = "Import cancelled. Import again to resume it."; }
        catch (Exception ex)
        {
            line.Text = "The import failed.";
            DarkBox.Show("The import failed: " + ex.Message, "SVR07 Launcher", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        Busy(false);
        OnShown();
    }
}
