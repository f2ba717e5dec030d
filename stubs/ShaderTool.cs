// Stand-in for the game's shader tools, built twice: XenosRecomp.exe (args: the game files folder,
// the shader file to write) and svr07_prelink.exe (args: that shader file, the cache to write).
// Each fails when its input is missing and writes its output from its input's contents.
using System.Security.Cryptography;

string tool = typeof(Program).Assembly.GetName().Name;
if (args.Length != 2) { Console.Error.WriteLine($"usage: {tool} INPUT OUTPUT"); return 2; }
string input = args[0], output = args[1];
using var sha = SHA1.Create();
string Hash(string file) => string.Concat(sha.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));

if (tool == "XenosRecomp")
{
    if (!File.Exists(Path.Combine(input, "default.xex")))
    {
        Console.Error.WriteLine($"no default.xex in {input}");
        return 1;
    }
    var files = Directory.GetFiles(input, "*", SearchOption.AllDirectories);
    File.WriteAllLines(output, files.Select(f => $"shader {f.Substring(input.Length).TrimStart('/', '\\')} {Hash(f)}"));
    Console.WriteLine($"translated the shaders of {files.Length} files");
    return 0;
}
if (!File.Exists(input))
{
    Console.Error.WriteLine($"{input} not found");
    return 1;
}
var lines = File.ReadAllLines(input);
File.WriteAllLines(output, new[] { $"pipelines {lines.Length} from {Hash(input)}" }.Concat(lines));
Console.WriteLine($"linked {lines.Length} shaders");
return 0;
