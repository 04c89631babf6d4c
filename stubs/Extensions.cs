// Stand-in for Math.FusedMultiplyAdd and Application.SetHighDpiMode/HighDpiMode, which .NET Framework 4.8 does not have: C# 14 static
// extension members, so the calls read as they do on newer .NET; see README.md (stubs).
namespace System.Windows.Forms
{
    /// <summary>The DPI mode that the code passes to Application.SetHighDpiMode; Windows Forms on Mono has none, so it is not used.</summary>
    public enum HighDpiMode { SystemAware }

    public static class ApplicationHighDpiExtensions
    {
        extension(Application)
        {
            /// <summary>Accepts the mode and reports success; there is nothing to set on net48 under Mono.</summary>
            public static bool SetHighDpiMode(HighDpiMode highDpiMode) => true;
        }
    }
}

namespace System
{
    public static class MathFusedMultiplyAddExtensions
    {
        extension(Math)
        {
            /// <summary>x*y+z, computed as two double operations (net48 has no fused multiply-add).</summary>
            public static double FusedMultiplyAdd(double x, double y, double z) => x * y + z;
        }
    }
}
