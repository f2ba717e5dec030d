using System.Diagnostics;
using SVR07Launcher.Dock;

namespace SVR07Launcher.Tabs;

/// <summary>
/// Starts the game: the exe for this CPU, with the native renderer argument when that exe has the
/// renderer, after making sure its shader cache is there.
/// </summary>
public class PlayTab : ILauncherTab
{
    private readonly Panel root;
    private readonly FlatButton play;
    private readonly Label state, cpu;

    public string Title => "Play";
    public Control View => root;

    /// <summary>The game started last; Program.WaitForNative waits on it.</summary>
    public static Process? PendingNative { get; private set; }

    public PlayTab()
    {
        root = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Bg };
        var col = Ui.Column();
        col.Controls.Add(new Label { Text = "SmackDown vs. Raw 2007", AutoSize = true, ForeColor = Theme.Ink, Font = Theme.Heavy(22f), Margin = new Padding(0, Theme.S(40), 0, Theme.S(4)) });
        col.Controls.Add(Ui.Text("Recompiled for PC. Pick your settings, mods and attires in the other pages, then play.", maxw: 560));
        play = new FlatButton { Kind = BtnKind.Play, Size = new Size(Theme.S(320), Theme.S(92)), Margin = new Padding(0, Theme.S(24), 0, Theme.S(16)) };
        play.Click += (_, _) =>
        {
            if (Launch(m => DarkBox.Show("Could not start the game: " + m, "SVR07 Launcher",
                    MessageBoxButtons.OK, MessageBoxIcon.Error), true))
                root.FindForm()?.Close();
        };
        col.Controls.Add(play);
        state = Ui.Text("", maxw: 560);
        cpu = Ui.Text("", maxw: 560);
        col.Controls.Add(state);
        col.Controls.Add(cpu);
        root.Controls.Add(col);
    }

    public void OnShown()
    {
        play.Text = NativeRenderer.Available ? "Play (native)" : "Play";
        bool installed = Paths.IsInstalled;
        play.Enabled = installed;
        state.ForeColor = installed ? Theme.Muted : Theme.AccentText;
        state.Text = !File.Exists(Paths.GameExe) ? $"The game is missing: {Paths.GameExe} was not found."
            : !installed ? "The game files are not imported yet: import them from your disc image in the Setup page."
            : ShaderCache.Current ? "Ready. The shader cache is current." : "Ready. The shader cache will be built before the game starts.";
        cpu.Text = Cpu.Describe();
    }

    /// <summary>
    /// Starts the game; false when it was not started. interactive shows the cache build and its
    /// failures in dialogs; otherwise a failed build goes to fail like any other reason.
    /// </summary>
    public static bool Launch(Action<string> fail, bool interactive)
    {
        if (!Paths.IsInstalled) { fail("Game files are not installed."); return false; }
        try
        {
            string exe = Cpu.GameExeForThisCpu();
            bool native = NativeRenderer.AvailableIn(exe);
            if (native && interactive)
            {
                CacheBuildDialog.Outcome o;
                while ((o = CacheBuildDialog.Run()).Error is { } error)
                    if (RendererError.ShowCacheFailure(error) != DialogResult.Retry) return false;
                if (o.Cancelled) return false;
            }
            else if (native && NativeRenderer.PrepareCache() is { } failed)
            {
                fail(failed.Message);
                return false;
            }
            NativeRenderer.ClearError();
            string args = native ? NativeRenderer.NativeArg : "";
            NativeRenderer.Log($"starting {exe} {args} ({Cpu.Describe()})");
            PendingNative = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, WorkingDirectory = Paths.Root });
            return true;
        }
        catch (Exception ex)
        {
            NativeRenderer.Log("could not start the game: " + ex.Message);
            fail(ex.Message);
            return false;
        }
    }
}
