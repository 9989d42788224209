/*
 * Launches the built desktop program as a child process on its own urls port, waits for its API to
 * answer Init and for a condition on its standard output, then kills it. One test runs the shipped
 * build; the other runs a hard-linked copy whose config turns update checks on and points them at
 * a local appcast served by an HttpListener.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Xunit;

namespace CaptureHost.Tests;

/// <summary>
/// Runs the built program as a user does; it needs a display (the README runs the tests under Xvfb).
/// </summary>
public class ProgramTests
{
    private static readonly string Sep = Path.DirectorySeparatorChar.ToString();
    /// <summary>
    /// Maps the test output folder to the program's by swapping the tests folder name, so both
    /// builds must keep the same relative layout.
    /// </summary>
    private static readonly string ProgramFolder = AppContext.BaseDirectory.Replace($"{Sep}tests{Sep}", $"{Sep}003_LanviroAvaloniaTrayer{Sep}");

    private static string Run(string folder, Func<string, bool> until)
    {
        var address = Api.FreeAddress();
        var info = new ProcessStartInfo(Path.Combine(folder, "Lanviro.Avalonia.Trayer")) { RedirectStandardOutput = true };
        info.Environment["urls"] = address;
        var output = new StringBuilder();
        using var program = Process.Start(info)!;
        // Output lines arrive on another thread, and the lock keeps appends from interleaving.
        program.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        program.BeginOutputReadLine();
        try
        {
            Assert.Equal("true", Api.WaitFor(address).PostAsync("api/Capture/Init", null).Result.Content.ReadAsStringAsync().Result);
            // Polls up to 100 times 100 ms apart, about ten seconds, after which the program must
            // still be running.
            for (var i = 0; i < 100 && !until(output.ToString()); i++)
                Thread.Sleep(100);
            Assert.False(program.HasExited);
            return output.ToString();
        }
        finally
        {
            // Killed in finally so a failed assertion leaves no process behind.
            program.Kill();
        }
    }

    [Fact]
    public void Program_OpensItsWindowAndServesTheApi()
    {
        var started = DateTime.Now;
        var output = Run(ProgramFolder, _ => DateTime.Now - started > TimeSpan.FromSeconds(3));
        // The shipped build must print no update status line within three seconds.
        Assert.DoesNotContain("手动升级状态检查", output);
    }

    [Fact]
    public void Program_OffersANewerVersionFromTheAppcastAndDownloadsIt()
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "updating");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        // cp -al hard-links the files, so the config is deleted and written anew below; writing in
        // place would change the shared file in the shipped build too.
        Process.Start("cp", new[] { "-al", ProgramFolder, folder })!.WaitForExit();
        var appcast = Api.FreeAddress() + "/";
        var config = Path.Combine(folder, "Lanviro.Avalonia.Trayer.dll.config");
        // Every quoted false becomes true, and the default appcast address is replaced with the
        // local one.
        var settings = File.ReadAllText(config).Replace("\"false\"", "\"true\"").Replace("http://localhost:8080/appcast.xml", appcast + "appcast.xml");
        File.Delete(config);
        File.WriteAllText(config, settings);

        using var server = new HttpListener();
        server.Prefixes.Add(appcast);
        server.Start();
        _ = Task.Run(() =>
        {
            while (server.IsListening)
            {
                var context = server.GetContext();
                // The appcast lists 0.9 and 2.1.0, so a program older than 2.1.0 is offered 2.1.0;
                // any other path, such as new.zip, gets the body package, which the last assertion
                // finds on disk.
                var body = Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath == "/appcast.xml"
                    ? $"""
                      <rss version="2.0" xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"><channel><title>Host</title>
                      <item><enclosure url="{appcast}old.zip" sparkle:version="0.9" /></item>
                      <item><enclosure url="{appcast}new.zip" sparkle:version="2.1.0" /></item>
                      </channel></rss>
                      """
                    : "package");
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });

        var output = Run(folder, o => o.Contains("手动升级状态检查"));
        Assert.Contains("发现可用更新 Host 2.1.0", output);
        Assert.Contains("手动升级状态检查：UpdateAvailable", output);
        Assert.Equal("package", File.ReadAllText(Path.Combine(folder, "new.zip")));
    }
}
