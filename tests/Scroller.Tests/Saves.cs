using System;
using System.IO;
using Xunit;

// The game keeps its saves beside the program; tests that write them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Saves
{
    /// <summary>The game's server setting points at the stand-in the tests start on this machine.</summary>
    public static readonly string ServerUrl = "http://127.0.0.1:" + FreePort();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void PointAtStandIn() => Environment.SetEnvironmentVariable("SCROLLER_SERVER", ServerUrl);

    private static int FreePort()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static string PathOf(string name) => Path.Combine(AppContext.BaseDirectory, name);

    public static void Clear(params string[] names)
    {
        foreach (var n in names)
            if (File.Exists(PathOf(n))) File.Delete(PathOf(n));
    }
}
