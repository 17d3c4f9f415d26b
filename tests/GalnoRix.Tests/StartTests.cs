/*
 * Starts the built GalnoRix.dll as a child process in a fresh copy of the data files and checks it
 * over real HTTP. The health endpoint must answer Healthy on 5003, the FIX acceptor must listen on
 * 7150, and plain HTTP on 5002 must send a temporary redirect to HTTPS. The home page and an
 * unknown route are checked as well.
 */
using System.Diagnostics;
using System.Net;
using Xunit;

namespace GalnoRix.Tests;

public class StartTests
{
    [Fact]
    public async Task ProgramServesPagesHealthAndRedirect()
    {
        // The built program, started as `dotnet run --project src` starts it, but in a copy of
        // the data files.
        var testProject = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
        // Reuses the test output's path below the test project, with its configuration and
        // framework folders, under src to find the program's own build output.
        var dll = Path.Combine(WorkDir.Src, Path.GetRelativePath(testProject, AppContext.BaseDirectory), "GalnoRix.dll");
        // enter: false keeps port 7150 in the copy and leaves the test process's working directory
        // unchanged.
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\"") { WorkingDirectory = WorkDir.Create(enter: false), RedirectStandardOutput = true };
        start.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        using var program = Process.Start(start)!;
        // Reads the child's output asynchronously, so the redirected stdout pipe cannot fill and
        // block it.
        program.BeginOutputReadLine();
        // Redirects are not followed, so the 307 itself can be checked. Any server certificate is
        // accepted.
        using var http = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            ServerCertificateCustomValidationCallback = (_, _, _, _) => true
        });
        try
        {
            WorkDir.WaitFor(() => WorkDir.Listening(5003));
            Assert.Equal("Healthy", await http.GetStringAsync("https://localhost:5003/health"));
            Assert.True(WorkDir.Listening(7150));

            var redirect = await http.GetAsync("http://localhost:5002/");
            Assert.Equal(HttpStatusCode.TemporaryRedirect, redirect.StatusCode);
            Assert.Equal("https://localhost:5003/", redirect.Headers.Location!.ToString());

            var home = await http.GetStringAsync("https://localhost:5003/");
            Assert.Contains("1. How to Connect to This Application Using FIX", home);
            Assert.Contains("5. How to Update the Dictionary (Data Dictionary)", home);
            Assert.Contains("Page not found", await http.GetStringAsync("https://localhost:5003/no-such-page"));
        }
        finally
        {
            // Kills the whole process tree even when an assertion fails, so the ports are freed.
            program.Kill(true);
        }
    }
}
