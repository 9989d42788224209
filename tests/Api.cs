/*
 * Gives the tests a running API: Client starts one lazily on first use, and Start picks a free
 * loopback port, hands it to the host through the urls variable and polls until the Swagger
 * document answers.
 */
using System.Net;
using System.Net.Sockets;
using Embed.WebApi;

namespace CaptureHost.Tests;

/// <summary>
/// Starts the web API the way the program does: WebAPIInit.Init on a background thread, with the
/// urls key taken from an environment variable.
/// </summary>
public static class Api
{
    /// <summary>
    /// Lazy runs Start once, so every test that reads Client shares one server; its default mode is
    /// thread-safe.
    /// </summary>
    private static readonly Lazy<HttpClient> Shared = new(Start);

    public static HttpClient Client => Shared.Value;

    public static HttpClient Start()
    {
        var address = FreeAddress();
        // The variable is process-wide, so a later Start call overwrites it for the next host.
        Environment.SetEnvironmentVariable("urls", address);
        IAspNetCoreInit api = new WebAPIInit();
        new Thread(api.Init) { IsBackground = true }.Start();
        return WaitFor(address);
    }

    public static string FreeAddress()
    {
        // Port 0 lets the system pick an unused port; the listener stops at once so the server can
        // bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        return address;
    }

    public static HttpClient WaitFor(string address)
    {
        var client = new HttpClient { BaseAddress = new Uri(address) };
        // Up to 300 tries 100 ms apart, about 30 seconds; any exception, including a non-success
        // status, counts as not ready yet.
        for (var i = 0; i < 300; i++)
        {
            try
            {
                client.GetAsync("/swagger/v1/swagger.json").Result.EnsureSuccessStatusCode();
                return client;
            }
            catch (Exception)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException($"the web API did not answer at {address}");
    }
}
