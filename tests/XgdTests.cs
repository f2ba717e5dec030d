/*
 * Builds small XDVDFS images in the temp folder with Image and an XEX2 header with Xex, then reads
 * them through Xgd and Setup.ImportIso. Image lays the data out from sector 40 and writes one
 * table per folder, its entries linked only through right offsets. It puts the volume descriptor
 * at sector 32 past the chosen partition offset, where the Xgd constructor looks. Sync gathers
 * progress reports in a list so the tests can check them afterwards.
 */
using System.Security.Cryptography;
using System.Text;
using SVR07Launcher;

namespace SVR07Launcher.Tests;

public class XgdTests
{
    /// <summary>
    /// Writes an XDVDFS image of the given files ("folder/name" for a file in a folder, one level)
    /// with its partition at offset; each folder's entries are chained through right offsets.
    /// </summary>
    static string Image(long offset, params (string path, byte[] data)[] files)
    {
        var blobs = new List<(int sector, byte[] data)>();
        // Data starts at sector 40, past the volume descriptor at sector 32.
        int next = 40;
        // Put reserves whole sectors and at least one even for empty data; for example, 5000 bytes
        // take (5000 + 2047) / 2048 = 3 sectors.
        int Put(byte[] d) { blobs.Add((next, d)); int s = next; next += Math.Max(1, (d.Length + 2047) / 2048); return s; }
        byte[] Table(IEnumerable<(string name, int sector, int size, byte attr)> entries)
        {
            var raw = entries.Select(e =>
            {
                // The first four bytes are the left and right offsets; left stays 0, so Xgd never
                // walks left.
                var b = new List<byte>(new byte[4]);
                b.AddRange(BitConverter.GetBytes(e.sector)); b.AddRange(BitConverter.GetBytes(e.size));
                // After sector and size come the attribute byte at 12 and the name length at 13,
                // with the name from 14, the offsets Xgd reads.
                b.Add(e.attr); b.Add((byte)e.name.Length); b.AddRange(Encoding.ASCII.GetBytes(e.name));
                while (b.Count % 4 != 0) b.Add(0xFF);
                return b.ToArray();
            }).ToList();
            var table = new List<byte>();
            for (int i = 0; i < raw.Count; i++)
            {
                // Each entry but the last gets its successor's offset / 4 as its right link; for
                // example, a "b.txt" entry (14 + 5 = 19, padded to 20) makes the next entry's
                // right value 5. The last entry keeps 0, which ends the chain.
                if (i + 1 < raw.Count) BitConverter.GetBytes((ushort)((table.Count + raw[i].Length) / 4)).CopyTo(raw[i], 2);
                table.AddRange(raw[i]);
            }
            return table.ToArray();
        }
        var root = new List<(string, int, int, byte)>();
        // Files are grouped by their first path part, with "" for root files, so only one folder
        // level is possible.
        foreach (var g in files.GroupBy(f => f.path.Contains('/') ? f.path.Split('/')[0] : ""))
            if (g.Key == "") root.AddRange(g.Select(f => (f.path, Put(f.data), f.data.Length, (byte)0x80)));
            else
            {
                var t = Table(g.Select(f => (f.path.Split('/')[1], Put(f.data), f.data.Length, (byte)0x80)).ToList());
                // The folder's table is stored as a data blob, and its root entry carries the 0x10
                // bit and the table length so that Xgd descends into it.
                root.Add((g.Key, Put(t), t.Length, 0x10));
            }
        var rt = Table(root);
        // The root table is put last, after all data and subtables, and its sector goes into the
        // descriptor.
        int rs = Put(rt);
        string path = Path.Combine(Path.GetTempPath(), $"svr07-{Guid.NewGuid():N}.iso");
        using var fs = File.Create(path);
        void At(long pos, byte[] d) { fs.Position = offset + pos; fs.Write(d, 0, d.Length); }
        // The descriptor is the 20-byte magic followed by the root table's sector and size, at
        // bytes 20 and 24.
        At(32 * 2048, Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA").Concat(BitConverter.GetBytes(rs)).Concat(BitConverter.GetBytes(rt.Length)).ToArray());
        foreach (var (s, d) in blobs) At((long)s * 2048, d);
        // Extends the file to the end of the last reserved sector.
        fs.SetLength(offset + (long)next * 2048);
        return path;
    }

    static byte[] Xex(uint title)
    {
        var h = new byte[0x200];
        void Be(int at, uint v) { h[at] = (byte)(v >> 24); h[at + 1] = (byte)(v >> 16); h[at + 2] = (byte)(v >> 8); h[at + 3] = (byte)v; }
        Encoding.ASCII.GetBytes("XEX2").CopyTo(h, 0);
        // The header lists two optional headers. The first, at 0x18, is skipped; the second, at
        // 0x20, is execution info at 0x100, so the title lands at 0x100 + 12 = 0x10C, where
        // TitleId reads it.
        Be(0x14, 2); Be(0x18, 0x00010001); Be(0x20, 0x00040006); Be(0x24, 0x100); Be(0x10C, title);
        return h;
    }

    /// <summary>
    /// 5000 bytes span three sectors, with a repeating 0-255 pattern so that a misplaced sector
    /// would show.
    /// </summary>
    static readonly byte[] Big = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

    [Fact]
    public void Reads_finds_and_extracts_an_image_then_resumes_or_repairs()
    {
        var xex = Xex(0x4D5307E6);
        // The XGD3 offset, a file inside a folder and a small root file are all covered by one
        // image.
        string iso = Image(0x2080000, ("default.xex", xex), ("media/intro.bin", Big), ("b.txt", Encoding.ASCII.GetBytes("hello")));
        string dir = Path.Combine(Path.GetTempPath(), "svr07-out-" + Guid.NewGuid().ToString("N"));
        using (var x = new Xgd(iso))
        {
            // Find ignores case and takes the full path only, so "intro.bin" alone is not found.
            var e = x.Find("DEFAULT.XEX")!;
            Assert.Equal(0x4D5307E6u, x.TitleId(e));
            using var sha = SHA1.Create();
            Assert.Equal(string.Concat(sha.ComputeHash(xex).Select(b => b.ToString("x2"))), x.Sha1(e));
            Assert.Null(x.Find("intro.bin"));
            Assert.NotNull(x.Find("media/intro.bin"));

            var seen = new List<(string, double)>();
            x.ExtractAll(dir, new Sync(seen), CancellationToken.None, false);
            Assert.Equal(Big, File.ReadAllBytes(Path.Combine(dir, "media", "intro.bin")));
            Assert.Equal(xex, File.ReadAllBytes(Path.Combine(dir, "default.xex")));
            // The last report is the final 1.0.
            Assert.Equal(1.0, seen.Last().Item2);

            // "HELLO" has the same length as "hello", so the size check keeps the user's copy
            // unless repair is asked for.
            File.WriteAllText(Path.Combine(dir, "b.txt"), "HELLO");
            x.ExtractAll(dir, new Sync(seen), CancellationToken.None, false);
            Assert.Equal("HELLO", File.ReadAllText(Path.Combine(dir, "b.txt")));
            x.ExtractAll(dir, new Sync(seen), CancellationToken.None, true);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "b.txt")));

            using var cts = new CancellationTokenSource();
            cts.Cancel();
            // With the token already cancelled, ExtractAll throws at its first entry, before any
            // file is written.
            Assert.ThrowsAny<OperationCanceledException>(() => x.ExtractAll(dir + "-2", new Sync(seen), cts.Token, false));
            Assert.False(File.Exists(Path.Combine(dir + "-2", "default.xex")));
        }
        Directory.Delete(dir, true);
        File.Delete(iso);
    }

    [Fact]
    public void Import_rejects_what_is_not_this_game_before_writing()
    {
        Game.Reset(installed: false);
        string text = Path.Combine(Path.GetTempPath(), "svr07-text.iso");
        File.WriteAllText(text, "not a disc");
        // Each image fails a different check: no disc volume, no default.xex, a title ID taken as
        // another game, and the expected title ID failing the version check.
        foreach (var (iso, message) in new[]
        {
            (text, "not an Xbox 360 disc image"),
            (Image(0, ("media/intro.bin", Big)), "default.xex not found"),
            (Image(0xFD90000, ("default.xex", Xex(0x4D5307E6))), "This is not WWE SmackDown vs. Raw 2007"),
            (Image(0, ("default.xex", Xex(0x545107E0))), "Wrong game version."),
        })
        {
            var ex = Assert.Throws<InvalidDataException>(() => Setup.ImportIso(iso, new Sync(new()), CancellationToken.None));
            Assert.Contains(message, ex.Message);
            File.Delete(iso);
        }
        // None of the rejected imports may create the game files folder.
        Assert.False(Directory.Exists(Paths.Assets));
    }

    /// <summary>Progress that records on the calling thread.</summary>
    sealed class Sync : IProgress<(string, double)>
    {
        private readonly List<(string, double)> seen;
        public Sync(List<(string, double)> seen) => this.seen = seen;
        /// <summary>
        /// Adds the value at once on the caller's thread, unlike Progress&lt;T&gt;, which posts to
        /// the captured synchronization context.
        /// </summary>
        public void Report((string, double) value) => seen.Add(value);
    }
}
