// Stand-in for System.Runtime.Intrinsics.X86, which net48 lacks: the members Cpu.SupportsX64V3
// reads, answered from this machine's CPU flags (the flags line of /proc/cpuinfo on Linux).
namespace System.Runtime.Intrinsics.X86;

internal static class CpuFlags
{
    private static readonly HashSet<string> Flags = Read();

    private static HashSet<string> Read()
    {
        try
        {
            var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("flags"));
            return new HashSet<string>(line?.Substring(line.IndexOf(':') + 1).Split(' ') ?? Array.Empty<string>());
        }
        catch (IOException)
        {
            return new HashSet<string>();
        }
    }

    public static bool Has(string flag) => Flags.Contains(flag);
}

public static class Avx { public static bool IsSupported => CpuFlags.Has("avx"); }
public static class Avx2 { public static bool IsSupported => CpuFlags.Has("avx2"); }
public static class Bmi1 { public static bool IsSupported => CpuFlags.Has("bmi1"); }
public static class Bmi2 { public static bool IsSupported => CpuFlags.Has("bmi2"); }
public static class Fma { public static bool IsSupported => CpuFlags.Has("fma"); }
public static class Lzcnt { public static bool IsSupported => CpuFlags.Has("abm"); }

public static class X86Base
{
    public static bool IsSupported => CpuFlags.Has("fpu");

    /// <summary>Leaf 1 only, and of its registers only ECX's MOVBE (bit 22) and F16C (bit 29).</summary>
    public static (int Eax, int Ebx, int Ecx, int Edx) CpuId(int functionId, int subFunctionId)
    {
        int ecx = functionId != 1 ? 0 : (CpuFlags.Has("movbe") ? 1 << 22 : 0) | (CpuFlags.Has("f16c") ? 1 << 29 : 0);
        return (0, 0, ecx, 0);
    }
}
