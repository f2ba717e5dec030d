/*
 * DarkBox builds themed modal dialogs that size themselves to their text, scroll long text inside
 * a capped panel, show an optional icon badge, lay out buttons from a spec and copy caption plus
 * text on Ctrl+C. Shots runs a preview main window parked off-screen and saves PNG captures of
 * every tab, a scrolled-to-bottom view where a tab scrolls, and sample message and renderer-error
 * boxes. The two meet through the Create overloads: Shots builds dialogs without showing them
 * modally, shows them without activation and captures them. Every capture pumps messages and waits
 * first, so each page has painted before it is saved.
 */
using System.Runtime.InteropServices;
using SVR07Launcher.Dock;

namespace SVR07Launcher.Tabs;

/// Themed message box that resizes to its text and scrolls inside itself
/// when the text is long, with a copy shortcut.
public static class DarkBox
{
    /// <summary>
    /// Picks the owner as the active form if it is visible, else the first visible open form; with
    /// none, the owner is null and Create gets hasOwner false. The dialog is disposed once
    /// ShowDialog returns.
    /// </summary>
    public static DialogResult Show(string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None)
    {
        var owner = Form.ActiveForm is { Visible: true } a ? a
            : Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
        using var dlg = Create(text, caption, buttons, icon, owner is not null);
        return dlg.ShowDialog(owner);
    }

    /// <summary>
    /// Maps the standard button sets to label and result pairs; any other value, including OK,
    /// falls back to a single OK button. The first pair becomes the primary, default button.
    /// </summary>
    public static Form Create(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool hasOwner = true)
    {
        var spec = buttons switch
        {
            MessageBoxButtons.OKCancel => new[] { ("OK", DialogResult.OK), ("Cancel", DialogResult.Cancel) },
            MessageBoxButtons.YesNo => new[] { ("Yes", DialogResult.Yes), ("No", DialogResult.No) },
            MessageBoxButtons.YesNoCancel => new[] { ("Yes", DialogResult.Yes), ("No", DialogResult.No), ("Cancel", DialogResult.Cancel) },
            MessageBoxButtons.RetryCancel => new[] { ("Retry", DialogResult.Retry), ("Cancel", DialogResult.Cancel) },
            _ => new[] { ("OK", DialogResult.OK) },
        };
        return Create(text, caption, icon, spec.Select(b => new BoxButton(b.Item1, b.Item2)).ToArray(), hasOwner);
    }

    /// <summary>
    /// Click, when given, runs on top of the button's normal DialogResult handling; a Result of
    /// None leaves the dialog open after the click.
    /// </summary>
    public sealed record BoxButton(string Label, DialogResult Result, Action? Click = null);

    /// <summary>
    /// Same owner lookup as the other Show overload, but with caller-built buttons; spec order is
    /// the left-to-right order on screen.
    /// </summary>
    public static DialogResult Show(string text, string caption, MessageBoxIcon icon, params BoxButton[] buttons)
    {
        var owner = Form.ActiveForm is { Visible: true } a ? a
            : Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
        using var dlg = Create(text, caption, icon, buttons, owner is not null);
        return dlg.ShowDialog(owner);
    }

    /// <summary>
    /// Without an owner the dialog goes into the taskbar, stays topmost and centres on the screen,
    /// since there is no parent to centre on. KeyPreview lets the form's KeyDown see Ctrl+C even
    /// while a button has focus.
    /// </summary>
    public static Form Create(string text, string caption, MessageBoxIcon icon, BoxButton[] spec, bool hasOwner = true)
    {
        var dlg = new Form
        {
            Text = caption,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = !hasOwner,
            StartPosition = hasOwner ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen,
            KeyPreview = true,
            AutoScaleMode = AutoScaleMode.None,
            TopMost = !hasOwner,
        };
        Theme.DarkWindow(dlg);

        // The enum aliases share values, so Hand and Stop land on Error, Exclamation on Warning
        // and Asterisk on Information. Any other icon gives an empty glyph, which removes the
        // badge and zeroes both iconBox and gap.
        var (glyph, color) = icon switch
        {
            MessageBoxIcon.Question => ("\uE9CE", Theme.Gold),
            MessageBoxIcon.Warning => ("\uE7BA", Theme.AccentText),
            MessageBoxIcon.Error => ("\uEA39", Theme.AccentText),
            MessageBoxIcon.Information => ("\uE946", Theme.Gold),
            _ => ("", Theme.Ink),
        };

        int pad = Theme.S(24), iconBox = glyph.Length > 0 ? Theme.S(44) : 0;
        int gap = glyph.Length > 0 ? Theme.S(16) : 0;
        int maxW = Theme.S(560), maxH = Theme.S(420);
        var flags = TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl;

        // Measures the text wrapped at maxW with unbounded height, using the same word-break and
        // no-prefix rules the label draws with, so an ampersand is shown as typed.
        var tsz = TextRenderer.MeasureText(text, Theme.Body, new Size(maxW, int.MaxValue), flags);
        // Adds a little slack to the measured width and raises narrow text to the S(240) floor, so
        // short messages still give a dialog of usable width.
        int textW = Math.Max(tsz.Width + Theme.S(4), Theme.S(240));
        int textH = tsz.Height;
        // Only text taller than maxH scrolls; shorter text is shown at its full measured height.
        bool scrolls = textH > maxH;

        var label = new Label
        {
            Text = text,
            AutoSize = false,
            UseMnemonic = false,
            ForeColor = Theme.Ink,
            Font = Theme.Body,
            Size = new Size(textW, textH),
        };
        Control content = label;
        if (scrolls)
        {
            // Adds the scroll bar width to the panel width so the bar does not cover the label's
            // right edge. Setting textH to maxH makes the dialog height follow the panel rather
            // than the full text.
            var panel = new Panel
            {
                AutoScroll = true,
                Size = new Size(textW + SystemInformation.VerticalScrollBarWidth + Theme.S(4), maxH),
                BackColor = Theme.Bg,
            };
            panel.Controls.Add(label);
            Theme.DarkScroll(panel);
            content = panel;
            textH = maxH;
        }

        // The content row is as tall as the taller of text and icon, plus top and bottom padding;
        // a one-line message is therefore still as tall as the icon badge.
        int innerH = Math.Max(textH, iconBox) + pad * 2;
        // Text starts to the right of the icon column; with no icon, iconBox and gap are zero and
        // it starts at pad.
        content.Location = new Point(pad + iconBox + gap, pad);

        dlg.Controls.Add(content);
        if (glyph.Length > 0)
            dlg.Controls.Add(new GlyphBadge(glyph, color)
            {
                Location = new Point(pad, pad - Theme.S(2)),
                Size = new Size(iconBox, iconBox),
            });

        var bar = new Panel { Dock = DockStyle.Bottom, Height = Theme.S(62), BackColor = Theme.Side };
        var row = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            FlowDirection = FlowDirection.RightToLeft,
            AutoSize = true,
            WrapContents = false,
            Padding = new Padding(0, Theme.S(13), Theme.S(16), 0),
            BackColor = Theme.Side,
        };
        var btns = new List<FlatButton>();
        foreach (var buttonSpec in spec)
        {
            // Each button is at least S(96) wide, or its label width plus S(28) when the label is
            // longer.
            int w = Math.Max(Theme.S(96), TextRenderer.MeasureText(buttonSpec.Label, Theme.Semi).Width + Theme.S(28));
            var b = new FlatButton
            {
                Text = buttonSpec.Label,
                DialogResult = buttonSpec.Click is not null && buttonSpec.Result == DialogResult.None ? DialogResult.None : buttonSpec.Result,
                Kind = btns.Count == 0 ? BtnKind.Primary : BtnKind.Normal,
                Size = new Size(w, Theme.S(36)),
                Margin = new Padding(Theme.S(8), 0, 0, 0),
            };
            var act = buttonSpec.Click;
            if (act is not null)
                b.Click += (_, _) => { try { act(); } catch (Exception ex) { Show(ex.Message, buttonSpec.Label, MessageBoxButtons.OK, MessageBoxIcon.Error); } };
            btns.Add(b);
        }
        // RightToLeft flow puts the first-added control at the right edge, so adding in reverse
        // leaves btns[0] leftmost and keeps spec order on screen.
        for (int i = btns.Count - 1; i >= 0; i--) row.Controls.Add(btns[i]);
        bar.Controls.Add(row);
        dlg.Controls.Add(bar);
        // spec must hold at least one entry, or btns[0] throws. Enter presses the first button;
        // Esc presses the last one, or the only one.
        dlg.AcceptButton = btns[0];
        dlg.CancelButton = btns.Count > 1 ? btns[^1] : btns[0];
        dlg.ActiveControl = btns[0];

        // The client width is the larger of the icon-and-text row and the button row with margins,
        // so a long row of buttons widens the dialog.
        int extraW = btns.Sum(b => b.Width + Theme.S(8)) + Theme.S(32);
        dlg.ClientSize = new Size(Math.Max(pad + iconBox + gap + content.Width + pad, extraW),
                                  innerH + bar.Height);
        dlg.KeyDown += (_, e) =>
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                // Copies the caption, a blank line and then the text; clipboard failures, such as
                // the clipboard being held elsewhere, are ignored.
                try { Clipboard.SetText(caption + "\r\n\r\n" + text); } catch { }
                e.Handled = true;
            }
        };
        return dlg;
    }

    /// <summary>
    /// Draws a translucent filled circle with a stronger outline and the glyph centred inside it,
    /// all in one colour at different alpha values.
    /// </summary>
    private sealed class GlyphBadge : Control
    {
        private readonly string glyph;
        private readonly Color col;
        public GlyphBadge(string glyph, Color col) { this.glyph = glyph; this.col = col; SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true); }
        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // The control paints everything itself, so it clears to the dialog background first.
            g.Clear(Theme.Bg);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using var bw = new SolidBrush(Color.FromArgb(40, col));
            g.FillEllipse(bw, 0, 0, Width - 1, Height - 1);
            using var pen = new Pen(Color.FromArgb(120, col), Theme.S(1.2f));
            g.DrawEllipse(pen, 0.5f, 0.5f, Width - 2, Height - 2);
            TextRenderer.DrawText(g, glyph, Theme.Icon(16f), new Rectangle(0, 0, Width, Height), col,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }

}

internal static class Shots
{
    /// <summary>
    /// Numbers shots across the whole run; next() formats it with two digits after the percent
    /// prefix.
    /// </summary>
    private static int shotNumber;
    private static readonly Point Off = new(-32000, -32000);
    [DllImport("dwmapi.dll")] private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT r, int size);

    [DllImport("user32.dll")] private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);

    [DllImport("user32.dll")] private static extern bool GetWindowRect(IntPtr hwnd, out RECT r);

    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hwnd, int cmd);

    [DllImport("user32.dll")] private static extern bool RedrawWindow(IntPtr hwnd, IntPtr rc, IntPtr rgn, uint flags);

    /// <summary>
    /// Field order matches the Win32 RECT layout: left, top, right, bottom.
    /// </summary>
    private struct RECT { public int L, T, R, B; }

    public static int Run(string dir, int pct)
    {
        Directory.CreateDirectory(dir);
        // Set by the Shown handler and read only after Application.Run returns, which happens once
        // that handler closes the form.
        int rc = 0;
        // The preview form keeps its first page and never takes focus; it is kept out of the
        // taskbar and parked off-screen.
        var form = new MainForm(startOnSettings: false, preview: true) { StartPosition = FormStartPosition.Manual, ShowInTaskbar = false, Location = Off };
        // Go runs on the UI thread; any failure writes "{pct}-error.txt" in dir and makes Run
        // return 1, and the form closes either way.
        form.Shown += async (_, _) =>
        {
            try { await Go(form, dir, pct); }
            catch (Exception ex) { File.WriteAllText(Path.Combine(dir, $"{pct}-error.txt"), ex.ToString()); rc = 1; }
            form.Close();
        };
        Application.Run(form);
        return rc;
    }

    private static async Task Go(MainForm form, string dir, int pct)
    {
        // With pct 150, the third call gives "150-03", and callers append a slug and ".png".
        string next() => Path.Combine(dir, $"{pct}-{++shotNumber:00}");
        var nav = form.Nav;
        await Settle(); await Settle();
        // The warm-up capture goes to a temp file that is overwritten each time and not kept.
        Capture(form, Path.Combine(Path.GetTempPath(), "svr07-shot-warmup.png"));

        await Settle();
        for (int i = 0; i < form.Tabs.Count; i++)
        {
            var t = form.Tabs[i];
            nav.SelectedIndex = i;
            await Settle(); await Settle();
            // A title such as "Game Settings" gives the slug "game-settings".
            string slug = t.Title.ToLowerInvariant().Replace(' ', '-');
            Capture(form, next() + $"-{slug}.png");
            if (Scroller(t.View) is { } sc)
            {
                // Asking for the full content height scrolls to the bottom, since WinForms clamps
                // the position to the scrollable range; the next line returns to the top.
                sc.AutoScrollPosition = new Point(0, sc.DisplayRectangle.Height);
                await Settle();
                Capture(form, next() + $"-{slug}-bottom.png");
                sc.AutoScrollPosition = Point.Empty;
            }
            if (t is SetupTab setup) // the mid-import state (PreviewBusy)
            {
                setup.PreviewBusy();
                await Settle();
                Capture(form, next() + "-setup-importing.png");
            }
        }

        // Message boxes.
        foreach (var (file, text, caption, buttons, icon) in new[]
        {
            ("box-question", "Back up your saves now?\n\nShader cache and mods are not copied.", "SVR07 Launcher", MessageBoxButtons.YesNo, MessageBoxIcon.Question),
            ("box-start-failed", "Could not start the game: Game files are not installed.", "SVR07 Launcher", MessageBoxButtons.OK, MessageBoxIcon.Error),
            ("box-long", string.Join("\n\n", Enumerable.Range(1, 14).Select(k => $"Line {k}: a long message to check the scrolling message box with many lines of text in it.")),
             "SVR07 Launcher", MessageBoxButtons.OK, MessageBoxIcon.Information),
        })
        {
            using var dlg = DarkBox.Create(text, caption, buttons, icon);
            // Shown modelessly so the loop can capture and close the dialog without waiting for
            // input.
            ShowOff(dlg);
            await Settle();
            Capture(dlg, next() + $"-{file}.png");
            dlg.Close();
        }
        // Renderer error boxes.
        foreach (var (file, text, gpu) in new[]
        {
            ("box-renderer-cache", RendererError.CacheText(new ShaderCache.Result(false, "XenosRecomp.exe, which translates the shaders, is missing or failed.", false)), "NVIDIA GeForce RTX 4060 Laptop GPU"),
            ("box-renderer-device", RendererError.GameText(NativeRenderer.DeviceFailedExitCode, new Dictionary<string, string> { ["what"] = "Direct3D 12 device creation failed: no graphics card accepted a Direct3D 12 device (feature level 12_0 or newer, shader model 6)", ["gpu"] = "Intel(R) HD Graphics 4000 (vendor 0x8086, 128 MB)", ["feature_level"] = "11_0", ["log"] = @"C:\Games\SVR07\logs\svr07.log" }), "Intel(R) HD Graphics 4000"),
        })
        {
            // Uses the custom-button overload, so the renderer error boxes show whatever buttons
            // RendererError.Buttons builds for the GPU name and log file.
            using var dlg = DarkBox.Create(text, RendererError.Caption, MessageBoxIcon.Error, RendererError.Buttons(gpu, NativeRenderer.LogFile));
            ShowOff(dlg);
            await Settle();
            Capture(dlg, next() + $"-{file}.png");
            dlg.Close();
        }
    }

    /// <summary>
    /// Reading Handle creates the window if needed; the off-screen position and no-activate show
    /// keep the dialog out of view and let the preview form keep focus.
    /// </summary>
    private static void ShowOff(Form d)
    {
        d.ShowInTaskbar = false;
        d.TopMost = false;
        d.StartPosition = FormStartPosition.Manual;
        d.Location = Off;
        ShowWindow(d.Handle, 4); // SW_SHOWNOACTIVATE
    }

    /// <summary>
    /// Pumps messages, waits (one second by default), then pumps again; awaiting also hands the UI
    /// thread back to the message loop during the wait.
    /// </summary>
    private static async Task Settle(int ms = 1000) { Application.DoEvents(); await Task.Delay(ms); Application.DoEvents(); }

    /// <summary>
    /// Yields every descendant of c depth-first, each parent before its children, but not c itself.
    /// </summary>
    private static IEnumerable<Control> All(Control c)
    {
        foreach (Control k in c.Controls)
        {
            yield return k;
            foreach (var d in All(k)) yield return d;
        }
    }

    /// <summary>
    /// Returns the view itself or its first descendant that auto-scrolls and is currently showing a
    /// vertical scroll bar; null means the tab gets no bottom shot.
    /// </summary>
    private static ScrollableControl? Scroller(Control view) =>
        new Control[] { view }.Concat(All(view)).OfType<ScrollableControl>().FirstOrDefault(
            s => s.AutoScroll && s.Visible && s.VerticalScroll.Visible);

    private static void Capture(Form f, string path)
    {
        // Two passes: the first goes to the throwaway warm-up file, and only the second, taken
        // after another pause and message pump, is saved to path.
        CaptureOnce(f, Path.Combine(Path.GetTempPath(), "svr07-shot-warmup.png"));
        // The page is caught partly painted in a fresh window: give the UI
        // thread a beat to paint, spin the message queue, and capture again.
        Thread.Sleep(400);
        Application.DoEvents();
        CaptureOnce(f, path);
    }

    private static void CaptureOnce(Form f, string path)
    {
        // Flush pending paints so the grab is complete: it can otherwise catch
        // a page whose content has not been painted yet.
        for (int i = 0; i < 3; i++)
        {
            f.Invalidate(true); f.Update(); f.Refresh();
            RedrawWindow(f.Handle, IntPtr.Zero, IntPtr.Zero, 0x0001 | 0x0004 | 0x0080 | 0x0100 | 0x0400); // INVALIDATE|ERASE|ALLCHILDREN|UPDATENOW|FRAME
            Application.DoEvents(); Thread.Sleep(150); Application.DoEvents();
        }
        // The window rect includes the invisible resize border, so the bitmap starts out larger
        // than the visible frame.
        GetWindowRect(f.Handle, out var wr);
        using var bmp = new Bitmap(wr.R - wr.L, wr.B - wr.T, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var gfx = Graphics.FromImage(bmp))
        {
            IntPtr dc = gfx.GetHdc();
            // PrintWindow renders the window into the bitmap's device context, so the off-screen
            // position does not matter.
            try { PrintWindow(f.Handle, dc, 2); /* PW_RENDERFULLCONTENT */ }
            finally { gfx.ReleaseHdc(dc); }
        }
        // The DWM frame extends beyond the window rect by the invisible resize
        // border; clip to the extended frame bounds so the edges are even.
        var keep = new Rectangle(0, 0, bmp.Width, bmp.Height);
        if (DwmGetWindowAttribute(f.Handle, 9 /* DWMWA_EXTENDED_FRAME_BOUNDS */, out var fr, Marshal.SizeOf<RECT>()) == 0)
        {
            // Converts the frame bounds to bitmap coordinates; with wr.L 100 and fr.L 107, the
            // kept area starts at x 7. If the DWM call fails or the overlap is empty, the whole
            // bitmap is saved.
            var inter = Rectangle.Intersect(keep, new Rectangle(fr.L - wr.L, fr.T - wr.T, fr.R - fr.L, fr.B - fr.T));
            if (inter is { Width: > 0, Height: > 0 }) keep = inter;
        }
        using var clip = bmp.Clone(keep, bmp.PixelFormat);
        clip.Save(path, System.Drawing.Imaging.ImageFormat.Png);
    }
}
