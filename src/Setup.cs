/*
 * Imports the game from a disc ISO into the assets folder. The image is checked first: default.xex
 * must exist, carry the expected title ID and match a fixed SHA-1. A wrong disc therefore throws
 * before anything is written to disk.
 */
namespace SVR07Launcher;

public static class Setup
{
    public static void ImportIso(string iso, IProgress<(string, double)> progress, CancellationToken ct, bool repair = false)
    {
        using var x = new Xgd(iso);
        var e = x.Find("default.xex") ?? throw new InvalidDataException("default.xex not found: this is not a game disc.");
        progress.Report(("Checking game version...", 0));
        if (x.TitleId(e) != 0x545107E0u) throw new InvalidDataException("This is not WWE SmackDown vs. Raw 2007 (Xbox 360, title 545107E0).");
        if (x.Sha1(e) != "5745805d807f672c7b1cb89767d7c884ecf76f53")
            throw new InvalidDataException("Wrong game version. The recomp is built for the retail release of SmackDown vs. Raw 2007; this disc's default.xex is different.");
        Directory.CreateDirectory(Paths.Assets);
        // This marker stays behind if extraction throws or is cancelled. It is deleted only after
        // default.xex is confirmed copied.
        File.WriteAllText(Paths.ImportUnfinished, "ISO import not finished");
        x.ExtractAll(Paths.Assets, progress, ct, repair);
        if (!File.Exists(Path.Combine(Paths.Assets, "default.xex"))) throw new InvalidDataException("default.xex missing after copy.");
        File.Delete(Paths.ImportUnfinished);
    }
}
