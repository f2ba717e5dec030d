using System.ComponentModel;
using System.Diagnostics;
using SVR07Launcher.Dock;

namespace SVR07Launcher.Tabs;

/// <summary>Small builders for the pages' controls, in the launcher's look.</summary>
public static class Ui
{
    public static DarkCombo Combo(params string[] items)
    {
        var c = new DarkCombo();
        c.Items.AddRange(items);
        if (items.Length > 0) c.SelectedIndex = 0;
        return c;
    }

    /// <summary>A label that wraps at maxw (unscaled units).</summary>
    public static Label Text(string text, int maxw = 560) => new DimLabel
    {
        Text = text, AutoSize = true, MaximumSize = new Size(Theme.S(maxw), 0),
        Margin = new Padding(0, 0, 0, Theme.S(10)),
    };

    /// <summary>The page body: a top-down column that grows with its content.</summary>
    public static FlowLayoutPanel Column() => new()
    {
        FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(Theme.S(28), Theme.S(24), Theme.S(28), Theme.S(24)),
        BackColor = Theme.Bg,
    };

    public static Label Head(string text) => new()
    {
        Text = text, AutoSize = true, ForeColor = Theme.Ink, Font = Theme.Font(12f, true),
        Margin = new Padding(0, Theme.S(14), 0, Theme.S(6)),
    };

    public static FlatButton Btn(string text, EventHandler click, int width)
    {
        var b = new FlatButton
        {
            Text = text, Size = new Size(Theme.S(width), Theme.S(34)),
            Margin = new Padding(0, Theme.S(4), Theme.S(8), Theme.S(4)),
        };
        b.Click += click;
        return b;
    }

    /// <summary>A button as wide as its text.</summary>
    public static FlatButton AutoBtn(string text, EventHandler click)
    {
        var b = Btn(text, click, 0);
        b.Width = TextRenderer.MeasureText(text, Theme.Semi).Width + Theme.S(28);
        b.Margin = new Padding(Theme.S(14), Theme.S(4), Theme.S(8), Theme.S(4));
        return b;
    }

    public static FlatButton Primary(FlatButton b)
    {
        b.Kind = BtnKind.Primary;
        return b;
    }

    /// <summary>
    /// Creates the folder when it is missing and opens it in the file browser; where none can
    /// open it, says where it is.
    /// </summary>
    public static void OpenFolder(string path)
    {
        Directory.CreateDirectory(path);
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
        catch (Win32Exception)
        {
            DarkBox.Show("No file browser could open the folder. It is here:\n" + path, "SVR07 Launcher",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
