/*
 * Opens MainForm inside the test process to check which page it starts on and how Ctrl+Tab moves
 * between pages. It also runs the launcher's --screenshot-all command as a process and checks the
 * picture files it writes.
 */
using System.Reflection;
using SVR07Launcher;

namespace SVR07Launcher.Tests;

public class WindowTests
{
    static MainForm Open(bool settings, string? tab)
    {
        var f = new MainForm(settings, tab) { ShowInTaskbar = false };
        f.Show();
        // Pumps the message loop for about 300 ms so that work queued during Show runs before the
        // asserts.
        for (int i = 0; i < 30; i++) { Application.DoEvents(); Thread.Sleep(10); }
        return f;
    }

    static void Key(Form f, Keys keys)
    {
        var msg = new Message();
        // ProcessCmdKey is protected, so reflection is used to feed it the key combination the way
        // a shortcut press would reach the form.
        typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(f, new object[] { msg, keys });
    }

    [Fact]
    public void Opens_on_the_asked_page_and_ctrl_tab_cycles_round()
    {
        Game.Reset();
        using (var f = Open(false, "mods"))
        {
            Assert.Equal(new[] { "Play", "Settings", "Mods", "Attire", "Saves", "Setup" }, f.Tabs.Select(t => t.Title));
            // "mods" is the third page, so index 2 is selected and only its view is visible.
            Assert.Equal(2, f.Nav.SelectedIndex);
            Assert.True(f.Tabs[2].View.Visible);
            Assert.False(f.Tabs[0].View.Visible);
        }
        using (var f = Open(false, "nosuch"))
        {
            // An unknown page name falls back on the first page.
            Assert.Equal(0, f.Nav.SelectedIndex);
            // Ctrl+Shift+Tab on the first page wraps to the last, index 5, and Ctrl+Tab there
            // wraps back to 0.
            Key(f, Keys.Control | Keys.Shift | Keys.Tab);
            Assert.Equal(5, f.Nav.SelectedIndex);
            Key(f, Keys.Control | Keys.Tab);
            Assert.Equal(0, f.Nav.SelectedIndex);
        }
        using (var f = Open(true, "mods"))
            Assert.Equal(1, f.Nav.SelectedIndex);
    }

    [Fact]
    public void Screenshot_tool_writes_a_picture_of_each_page()
    {
        Game.Reset();
        string dir = Path.Combine(Path.GetTempPath(), "svr07-shots-" + Guid.NewGuid().ToString("N"));
        Assert.Equal(0, Game.Run($"--screenshot-all \"{dir}\" 100"));
        // Substring(7) cuts the fixed-length prefix before the page name. Box, "-bottom" and
        // setup-importing pictures are filtered out, leaving one name per page. Because sorting on
        // the full file name gives tab order rather than alphabetical order, that prefix must
        // carry the page order.
        var pages = Directory.GetFiles(dir, "100-*.png").Select(Path.GetFileNameWithoutExtension).OrderBy(f => f)
            .Select(f => f!.Substring(7)).Where(s => !s.StartsWith("box") && !s.EndsWith("-bottom") && s != "setup-importing");
        Assert.Equal(new[] { "play", "settings", "mods", "attire", "saves", "setup" }, pages);
        // Exactly five box pictures are expected.
        Assert.Equal(5, Directory.GetFiles(dir, "100-*-box-*.png").Length);
        Directory.Delete(dir, true);
    }
}
