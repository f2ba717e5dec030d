/*
 * Runs the shader cache build behind a modal dialog with a working Cancel. Run returns at once
 * when ShaderCache.Current is true; otherwise the dialog's Shown handler runs
 * NativeRenderer.PrepareCache on a worker thread, shows its progress messages, stores an Outcome
 * and closes the dialog, and Run returns that Outcome.
 */
namespace SVR07Launcher.Tabs;

using SVR07Launcher.Dock;

/// <summary>
/// Shown when the native Play path needs the shader cache and it is not current.
/// A modal with a working Cancel, so the build is never a dead window.
/// </summary>
public class CacheBuildDialog : Form
{
    /// <summary>
    /// Cancelled with a null Error means the build was stopped; otherwise Error holds the build's
    /// result, or one built from an exception.
    /// </summary>
    public sealed record Outcome(bool Cancelled, ShaderCache.Result? Error);

    readonly Label line = new DimLabel { AutoSize = false, Width = Theme.S(440), Height = Theme.S(36), ForeColor = Theme.Muted, Text = "Starting..." };
    readonly CancellationTokenSource cts = new();
    /// <summary>
    /// Starts as cancelled, so a dialog that closes before the build records anything reads as
    /// cancelled.
    /// </summary>
    Outcome outcome = new(true, null);

    CacheBuildDialog()
    {
        Text = "SVR07 - building the shader cache";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false; ControlBox = false;
        StartPosition = FormStartPosition.CenterParent;
        AutoScaleMode = AutoScaleMode.None;
        Theme.DarkWindow(this);
        // Room for the wrapped how-it-works, bar, progress line and a button whose own scaled
        // rendering height is part of the layout below.
        ClientSize = new Size(Theme.S(480), Theme.S(190));

        var col = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(Theme.S(18)),
            WrapContents = false, BackColor = Theme.Bg,
        };
        col.Controls.Add(new DimLabel
        {
            AutoSize = true, MaximumSize = new Size(Theme.S(440), 0), ForeColor = Theme.Ink,
            Margin = new Padding(0, 0, 0, Theme.S(8)),
            Text = "The native renderer needs its shader cache, made once from your own game files "
                 + "(and again after an update or an ISO repair).",
        });
        col.Controls.Add(new AccentBar { Style = ProgressBarStyle.Marquee, Width = Theme.S(440), Height = Theme.S(14), MarqueeAnimationSpeed = 30 });
        col.Controls.Add(line);
        var cancel = new FlatButton
        {
            Text = "Cancel", Width = Theme.S(96), Height = Theme.S(34),
        };
        // The button is disabled so Cancel fires once; the dialog stays open until the build
        // notices the token and OnShown closes it.
        cancel.Click += (_, _) => { cancel.Enabled = false; line.Text = "Stopping..."; cts.Cancel(); };
        col.Controls.Add(cancel);
        Controls.Add(col);
        Shown += OnShown;
    }

    public static Outcome Run()
    {
        if (ShaderCache.Current) return new(false, null);
        using var dlg = new CacheBuildDialog();
        dlg.ShowDialog();
        return dlg.outcome;
    }

    async void OnShown(object? _, EventArgs e)
    {
        // Created on the UI thread, so updates run there; messages longer than 120 characters are
        // cut to 120.
        var progress = new Progress<string>(s => line.Text = s.Length > 120 ? s[..120] : s);
        try
        {
            // The build runs off the UI thread, keeping the marquee moving and Cancel clickable.
            var r = await Task.Run(() => NativeRenderer.PrepareCache(progress, cts.Token));
            outcome = new(false, r);
        }
        catch (OperationCanceledException) { outcome = new(true, null); }
        catch (Exception ex) { outcome = new(false, new ShaderCache.Result(false, ex.Message, false)); }
        // Closing here ends ShowDialog in Run, which then reads outcome.
        Close();
    }
}
