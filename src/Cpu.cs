using System.Runtime.Intrinsics.X86;

namespace SVR07Launcher;

/// <summary>
/// A CPU with AVX+AVX2+BMI1+BMI2+FMA+LZCNT+MOVBE+F16C picks svr07_v3.exe. A missing
/// v3.exe falls back to the generic build. Set SVR07_FORCE_COMPAT=1 to exercise that path.
/// </summary>
public static class Cpu
{
    public static bool SupportsX64V3
    {
        get
        {
            try
            {
                if (Environment.GetEnvironmentVariable("SVR07_FORCE_COMPAT") == "1")
                    return false;
                // MOVBE and F16C have no IsSupported flag here, so they are read from CPUID leaf 1
                // below.
                if (!Avx.IsSupported || !Avx2.IsSupported || !Bmi1.IsSupported ||
                    !Bmi2.IsSupported || !Fma.IsSupported || !Lzcnt.IsSupported ||
                    !X86Base.IsSupported)
                    return false;
                var (_, _, ecx, _) = X86Base.CpuId(1, 0);
                // CPUID leaf 1 ECX bit 22 is MOVBE and bit 29 is F16C; both must be set.
                return (ecx & (1 << 22)) != 0 && (ecx & (1 << 29)) != 0; // MOVBE, F16C
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// v3 is chosen only when both the file exists and the CPU qualifies.
    /// </summary>
    public static string GameExeForThisCpu() =>
        File.Exists(Paths.GameExeV3) && SupportsX64V3 ? Paths.GameExeV3 : Paths.GameExe;

    public static string Describe() => $"cpu x86-64-v3 {(SupportsX64V3 ? "yes" : "no")}, v3 exe {(File.Exists(Paths.GameExeV3) ? "present" : "absent")} -> {Path.GetFileName(GameExeForThisCpu())}";
}
