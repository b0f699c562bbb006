using System;
using System.Linq;

namespace Scroller;

// Developer shortcuts read from the command line.
public static class DevOptions
{
    // The argument following a flag, upper-cased; null when the flag is absent
    // or has no value after it.
    private static string After(string flag)
    {
        string[] a = Environment.GetCommandLineArgs();
        for (int i = 1; i < a.Length - 1; i++)
            if (a[i].Equals(flag, StringComparison.OrdinalIgnoreCase))
                return a[i + 1].ToUpperInvariant();
        return null;
    }

    public static string SurfacePlanet => After("--planet");
    public static string OrbitPlanet => After("--orbit");

    // --room <n>: surface room override; null when absent or not a number.
    public static int? SurfaceRoom =>
        int.TryParse(After("--room"), out int n) ? n : null;
}
