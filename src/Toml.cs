using System.Text;

namespace SVR07Launcher;

/// <summary>
/// The game's settings file, svr07.toml, edited line by line: only the top-level string keys the
/// launcher sets are touched; every other line, comment and table stays as it was.
/// </summary>
public class Toml
{
    private readonly List<string> lines;

    /// <summary>Reads svr07.toml; a missing file is an empty one.</summary>
    public Toml() => lines = File.Exists(Paths.Toml) ? File.ReadAllLines(Paths.Toml).ToList() : new();

    /// <summary>The string value of a top-level key, or null when it is absent or not a string.</summary>
    public string? GetString(string key)
    {
        int i = Find(key);
        if (i < 0) return null;
        string v = lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
        if (v.StartsWith('\''))
        {
            int end = v.IndexOf('\'', 1);
            return end > 0 ? v.Substring(1, end - 1) : null;
        }
        if (!v.StartsWith('"')) return null;
        var sb = new StringBuilder();
        for (int k = 1; k < v.Length; k++)
        {
            char c = v[k];
            if (c == '"') return sb.ToString();
            if (c != '\\' || k + 1 >= v.Length) { sb.Append(c); continue; }
            char e = v[++k];
            if (e is 'u' or 'U')
            {
                int n = e == 'u' ? 4 : 8;
                if (k + n >= v.Length) return null;
                sb.Append(char.ConvertFromUtf32(Convert.ToInt32(v.Substring(k + 1, n), 16)));
                k += n;
            }
            else sb.Append(e switch { 'n' => '\n', 't' => '\t', 'r' => '\r', 'b' => '\b', 'f' => '\f', _ => e });
        }
        return null;
    }

    /// <summary>Replaces the key's line, or adds one after the other top-level keys.</summary>
    public void SetString(string key, string value)
    {
        var sb = new StringBuilder($"{key} = \"");
        foreach (char c in value)
            sb.Append(c switch
            {
                '"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\t' => "\\t", '\r' => "\\r",
                _ when c < ' ' || c == '\x7f' => $"\\u{(int)c:X4}",
                _ => c.ToString(),
            });
        string line = sb.Append('"').ToString();
        int i = Find(key);
        if (i >= 0) { lines[i] = line; return; }
        int table = lines.FindIndex(l => l.TrimStart().StartsWith('['));
        lines.Insert(table < 0 ? lines.Count : table, line);
    }

    public void Remove(string key)
    {
        int i = Find(key);
        if (i >= 0) lines.RemoveAt(i);
    }

    public void Save() => File.WriteAllLines(Paths.Toml, lines);

    /// <summary>The line of a top-level key: before the first [table], and not a comment.</summary>
    private int Find(string key)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            string t = lines[i].TrimStart();
            if (t.StartsWith('[')) return -1;
            if (t.StartsWith(key, StringComparison.Ordinal) && t.Substring(key.Length).TrimStart().StartsWith('='))
                return i;
        }
        return -1;
    }
}
