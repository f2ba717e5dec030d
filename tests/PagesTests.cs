/*
 * Drives the Settings, Mods, Attire and Saves pages and the Toml helper inside the test process.
 * Each test first calls Game.Reset, so it starts without svr07.toml, the launcher config, mods or
 * saves. A page is built and given OnShown, then its controls are found through Game.All and its
 * buttons pressed with Game.Click. Results are read back from svr07.toml, Config.Load or the file
 * system.
 */
using SVR07Launcher;
using SVR07Launcher.Tabs;

namespace SVR07Launcher.Tests;

/// <summary>Settings, Mods, Attire and Saves, through their pages and svr07.toml.</summary>
public class PagesTests
{
    [Fact]
    public void Toml_edits_keep_other_lines_and_escape_strings()
    {
        Game.Reset();
        // The attire_picks line sits under the [video] header, so it belongs to that table and
        // must not count as the top-level key.
        File.WriteAllLines(Paths.Toml, new[] { "# settings", "width = 1280 # px", "", "[video]", "attire_picks = \"table key\"" });
        var toml = new Toml();
        Assert.Null(toml.GetString("attire_picks"));
        // The value holds quotes and a backslash so that escaping on save and unescaping on read
        // are both exercised.
        toml.SetString("attire_picks", "a \"b\" c:\\d");
        toml.Save();
        // The new top-level key is expected just before the first table header, with each quote
        // written as \" and each backslash as \\, while the comment, blank and trailing-comment
        // lines stay as they were.
        Assert.Equal(new[] { "# settings", "width = 1280 # px", "", "attire_picks = \"a \\\"b\\\" c:\\\\d\"", "[video]", "attire_picks = \"table key\"" },
            File.ReadAllLines(Paths.Toml));
        Assert.Equal("a \"b\" c:\\d", new Toml().GetString("attire_picks"));
        toml.Remove("attire_picks");
        toml.Save();
        // Remove drops only the top-level key; the table's key of the same name is left alone.
        Assert.Equal(new[] { "# settings", "width = 1280 # px", "", "[video]", "attire_picks = \"table key\"" }, File.ReadAllLines(Paths.Toml));
    }

    [Fact]
    public void Settings_page_saves_both_files_and_leaves_out_an_empty_adapter()
    {
        Game.Reset();
        // The user's comment line must survive both saves.
        File.WriteAllText(Paths.Toml, "# mine\n");
        var page = new SettingsTab();
        page.OnShown();
        Game.All(page.View).OfType<CheckBox>().Single().Checked = true;
        var adapter = Game.All(page.View).OfType<TextBox>().Single();
        adapter.Text = "GeForce";
        Game.Click(page.View, "Save");
        Assert.True(Config.Load().SkipLauncher);
        Assert.Equal(new[] { "# mine", "svr07_native_adapter = \"GeForce\"" }, File.ReadAllLines(Paths.Toml));
        // A whitespace-only adapter name counts as empty, so saving removes the
        // svr07_native_adapter line instead of writing an empty value.
        adapter.Text = " ";
        Game.Click(page.View, "Save");
        Assert.Equal(new[] { "# mine" }, File.ReadAllLines(Paths.Toml));
    }

    [Fact]
    public void Active_pack_is_its_folder_only_while_set_and_present()
    {
        Game.Reset();
        Assert.Null(ModsTab.ActivePackPath());
        Directory.CreateDirectory(Path.Combine(Paths.Mods, "packB"));
        new Config { ActivePack = "packB" }.Save();
        Assert.Equal(Path.Combine(Paths.Mods, "packB"), ModsTab.ActivePackPath());
        // A pack name whose folder does not exist under Paths.Mods gives null, just as having no
        // pack set does.
        new Config { ActivePack = "gone" }.Save();
        Assert.Null(ModsTab.ActivePackPath());
    }

    [Fact]
    public void Attire_page_reads_picks_and_writes_back_the_well_formed_ones()
    {
        Game.Reset();
        // Both ";" and "," separate picks and spaces around "=" are allowed; "bad=x" has no
        // superstar:attire pair and "=y" has no key, so only two picks should survive.
        File.WriteAllText(Paths.Toml, "attire_picks = \"12:2=red; bad=x, 3:1 = blue,=y\"\n");
        var page = new AttireTab();
        page.OnShown();
        Assert.Equal(new[] { "superstar 12, attire 2  =  red", "superstar 3, attire 1  =  blue" },
            Game.All(page.View).OfType<ListBox>().Single(l => l.Items.Count > 0).Items.Cast<string>());
        Game.Click(page.View, "Apply");
        // Apply writes back only the well-formed picks, joined by ", " and without spaces around
        // "=".
        Assert.Equal("12:2=red, 3:1=blue", new Toml().GetString("attire_picks"));
    }

    [Fact]
    public void Backup_copies_the_whole_userdata_tree()
    {
        Game.Reset();
        // Files at two depths check that the backup copies subfolders recursively.
        Directory.CreateDirectory(Path.Combine(Paths.UserData, "slot1", "deep"));
        File.WriteAllText(Path.Combine(Paths.UserData, "a.sav"), "a");
        File.WriteAllText(Path.Combine(Paths.UserData, "slot1", "deep", "c.sav"), "c");
        string dest = SavesTab.BackUp();
        Assert.StartsWith(Paths.Backups, dest);
        Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.sav")));
        Assert.Equal("c", File.ReadAllText(Path.Combine(dest, "slot1", "deep", "c.sav")));
    }
}
