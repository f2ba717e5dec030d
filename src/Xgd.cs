using System.Security.Cryptography;
using System.Text;

namespace SVR07Launcher;

/// <summary>
/// Read-only reader of an Xbox 360 disc image (XDVDFS): the game partition at offset 0 (a plain
/// game image), 0x2080000 (XGD3) or 0xFD90000 (XGD2), 2048-byte sectors, the volume descriptor at
/// sector 32 and directories stored as binary trees of entries.
/// </summary>
public sealed class Xgd : IDisposable
{
    private const int Sector = 2048;
    public sealed record Entry(string Path, long Start, long Size, bool IsFolder);

    private readonly FileStream fs;
    private readonly long partition;
    /// <summary>Folders come before what they hold.</summary>
    private readonly List<Entry> entries = new();

    public Xgd(string path)
    {
        fs = File.OpenRead(path);
        try
        {
            foreach (long p in new long[] { 0, 0x2080000, 0xFD90000 })
            {
                var vd = ReadAt(p + 32 * Sector, 28);
                if (vd.Length < 28 || Encoding.ASCII.GetString(vd, 0, 20) != "MICROSOFT*XBOX*MEDIA") continue;
                partition = p;
                ReadFolder(BitConverter.ToUInt32(vd, 20), BitConverter.ToUInt32(vd, 24), "");
                return;
            }
            throw new InvalidDataException("This file is not an Xbox 360 disc image.");
        }
        catch
        {
            fs.Dispose();
            throw;
        }
    }

    public void Dispose() => fs.Dispose();

    /// <summary>Walks the folder's entry tree in order: left subtree, the entry, right subtree.</summary>
    private void ReadFolder(uint sector, uint size, string prefix)
    {
        var table = ReadAt(partition + (long)sector * Sector, (int)size);
        if (table.Length < size) throw new InvalidDataException("The disc image is cut short.");
        var seen = new HashSet<int>();
        void Node(int off)
        {
            if (off + 14 > table.Length || !seen.Add(off))
                throw new InvalidDataException("The disc image has a broken folder.");
            int left = BitConverter.ToUInt16(table, off), right = BitConverter.ToUInt16(table, off + 2);
            if (left == 0xFFFF) return; // padding: an empty folder
            if (left != 0) Node(left * 4);
            int len = table[off + 13];
            if (off + 14 + len > table.Length) throw new InvalidDataException("The disc image has a broken folder.");
            string name = prefix + Encoding.ASCII.GetString(table, off + 14, len);
            uint start = BitConverter.ToUInt32(table, off + 4), bytes = BitConverter.ToUInt32(table, off + 8);
            bool folder = (table[off + 12] & 0x10) != 0;
            entries.Add(new Entry(name, partition + (long)start * Sector, bytes, folder));
            if (folder && bytes > 0) ReadFolder(start, bytes, name + "/");
            if (right != 0) Node(right * 4);
        }
        if (size > 0) Node(0);
    }

    private byte[] ReadAt(long pos, int count)
    {
        var buf = new byte[count];
        fs.Position = pos;
        int n = 0, r;
        while (n < count && (r = fs.Read(buf, n, count - n)) > 0) n += r;
        return n == count ? buf : buf.Take(n).ToArray();
    }

    /// <summary>The file at this path ("default.xex", "folder/file"), any case; null when there is none.</summary>
    public Entry? Find(string name) =>
        entries.FirstOrDefault(e => !e.IsFolder && e.Path.Equals(name.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase));

    /// <summary>The title ID in an XEX2 file's execution info (optional header 0x00040006).</summary>
    public uint TitleId(Entry e)
    {
        uint Be(long at) => at + 4 <= e.Size && ReadAt(e.Start + at, 4) is { Length: 4 } b
            ? (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]) : throw new InvalidDataException(e.Path + " is cut short.");
        if (Be(0) != 0x58455832) throw new InvalidDataException(e.Path + " is not an XEX2 file."); // "XEX2"
        uint count = Be(0x14);
        for (uint i = 0; i < count; i++)
            if (Be(0x18 + i * 8) == 0x00040006) return Be(Be(0x1C + i * 8) + 12);
        throw new InvalidDataException(e.Path + " has no execution info.");
    }

    /// <summary>Lowercase hex SHA-1 of the file.</summary>
    public string Sha1(Entry e)
    {
        using var sha = SHA1.Create();
        Copy(e, (b, n) => sha.TransformBlock(b, 0, n, null, 0), CancellationToken.None);
        sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        return string.Concat(sha.Hash.Select(b => b.ToString("x2")));
    }

    private void Copy(Entry e, Action<byte[], int> sink, CancellationToken ct)
    {
        var buf = new byte[1 << 20];
        fs.Position = e.Start;
        for (long left = e.Size; left > 0;)
        {
            ct.ThrowIfCancellationRequested();
            int n = fs.Read(buf, 0, (int)Math.Min(buf.Length, left));
            if (n <= 0) throw new InvalidDataException("The disc image is cut short in " + e.Path + ".");
            sink(buf, n);
            left -= n;
        }
    }

    /// <summary>
    /// Writes every file and folder under dir. Without repair a file already there with the right
    /// size is kept, so an interrupted import resumes; with repair every file is written again.
    /// </summary>
    public void ExtractAll(string dir, IProgress<(string, double)> progress, CancellationToken ct, bool repair)
    {
        double total = Math.Max(1, entries.Where(e => !e.IsFolder).Sum(e => e.Size)), done = 0;
        Directory.CreateDirectory(dir);
        foreach (var e in entries)
        {
            ct.ThrowIfCancellationRequested();
            string target = Path.Combine(dir, e.Path.Replace('/', Path.DirectorySeparatorChar));
            if (e.IsFolder) { Directory.CreateDirectory(target); continue; }
            progress.Report(("Copying " + e.Path, done / total));
            if (repair || !File.Exists(target) || new FileInfo(target).Length != e.Size)
            {
                using var o = File.Create(target);
                Copy(e, (b, n) => o.Write(b, 0, n), ct);
            }
            done += e.Size;
        }
        progress.Report(("All game files copied.", 1));
    }
}
