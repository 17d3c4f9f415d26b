using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

// Every test runs in the process working directory, which the program's relative paths use.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalnoRix.Tests;

/// <summary>
/// A temporary working directory holding copies of src's data files; tests never touch src/.
/// </summary>
public static class WorkDir
{
    public static readonly string Src = FindSrc();
    // The start test runs the program itself on the configured 7150; the in-process acceptors
    // use this one.
    public const int FixPort = 7160;

    private static string FindSrc()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "simpleacc.cfg")))
        {
            dir = dir.Parent;
        }
        return Path.Combine(dir.FullName, "src");
    }

    public static string Create(bool enter = true)
    {
        var dir = Directory.CreateTempSubdirectory("galnorix").FullName;
        foreach (var name in new[] { "simpleacc.cfg", "FIXT11.xml", "FIXFSRA.xml", "testCert.pfx" })
        {
            File.Copy(Path.Combine(Src, name), Path.Combine(dir, name));
        }
        if (enter)
        {
            var cfg = Path.Combine(dir, "simpleacc.cfg");
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("SocketAcceptPort=7150", $"SocketAcceptPort={FixPort}"));
            Directory.SetCurrentDirectory(dir);
        }
        return dir;
    }

    public static QuickFixService StartService() => new QuickFixService(NullLogger<QuickFixService>.Instance);

    public static void WaitFor(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met");
            Thread.Sleep(50);
        }
    }

    public static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient("localhost", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
