/*
 * Exercises the capture web API through the shared client: each test first switches the camera off
 * through Camera.UnInit or on through the Init endpoint, then checks placeholder images, frame
 * sizes, results, parameter round trips, the chat hub, the Swagger listing and the 500 answer. The
 * last test drives the CameraLib camera directly through dependency injection. All tests share one
 * server and one camera state, so each sets the state it needs before checking; parallel runs are
 * turned off by the assembly attribute in FrameworkCoreTests.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using CameraLib;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CaptureHost.Tests;

public class CaptureApiTests
{
    private static readonly HttpClient Http = Api.Client;

    private static void Init() => Assert.True(Http.PostAsync("api/Capture/Init", null).Result.Content.ReadFromJsonAsync<bool>().Result);

    /// <summary>
    /// Switches the device off through a new Camera rather than the API; the tests that follow
    /// expect the server's endpoints to show the off state afterwards.
    /// </summary>
    private static void UnInit() => new Camera().UnInit();

    private static byte[] Get(string path) => Http.GetByteArrayAsync(path).Result;

    /// <summary>
    /// Placeholder images are files beside the test assembly, and answers must match them byte for
    /// byte.
    /// </summary>
    private static byte[] Placeholder(string name) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, name));

    /// <summary>
    /// A BMP starts with the ASCII bytes BM, and its width and height are 32-bit integers at
    /// offsets 18 and 22, so a 640 by 480 image gives (640, 480).
    /// </summary>
    private static (int Width, int Height) BmpSize(byte[] bmp)
    {
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
        return (BitConverter.ToInt32(bmp, 18), BitConverter.ToInt32(bmp, 22));
    }

    private static JsonElement Json(string path) => Http.GetFromJsonAsync<JsonElement>(path).Result;

    /// <summary>
    /// Sends the value as a JSON body in a PATCH request and reads a JSON bool back.
    /// </summary>
    private static bool Patch(string path, int value) =>
        Http.PatchAsJsonAsync(path, value).Result.Content.ReadFromJsonAsync<bool>().Result;

    [Fact]
    public void Init_AnswersTrue() => Init();

    [Fact]
    public void Previews_AreQuarterSizeFramesAfterInitAndPlaceholdersBefore()
    {
        // Before Init each endpoint answers with its fixed placeholder file instead of a frame.
        UnInit();
        Assert.Equal(Placeholder("noConnectImage.jpg"), Get("api/Capture/Preview"));
        Assert.Equal(Placeholder("transparentImage.png"), Get("api/Capture/Annex"));
        Assert.Equal(Placeholder("noConnectImage2.jpg"), Get("api/Capture/SolePreviewBySideCamera"));

        Init();
        // After Init previews are BMPs: main and annex previews are 160 by 120, a quarter of the
        // 640-pixel result width, and the side camera preview 320 by 240.
        Assert.Equal((160, 120), BmpSize(Get("api/Capture/Preview")));
        Assert.Equal((160, 120), BmpSize(Get("api/Capture/Annex")));
        Assert.Equal((320, 240), BmpSize(Get("api/Capture/SolePreviewBySideCamera")));
    }

    [Fact]
    public void CaptureResults_AreSoleAndUpperImagesAfterInitAndNullBefore()
    {
        UnInit();
        // Without an initialised device the endpoint answers JSON null.
        Assert.Equal(JsonValueKind.Null, Json("api/Capture/CaptureResults").ValueKind);

        Init();
        // Results come as a JSON array of base64 strings, one per image.
        var images = Json("api/Capture/CaptureResults").EnumerateArray().Select(e => Convert.FromBase64String(e.GetString()!)).ToArray();
        Assert.Equal(2, images.Length);
        Assert.Equal((640, 480), BmpSize(images[0]));
        // Byte 28 is the low byte of the BMP bits-per-pixel field: the first image has 8 bits per
        // pixel, the second 24.
        Assert.Equal(8, images[0][28]);
        Assert.Equal(24, images[1][28]);
    }

    [Fact]
    public void SoleResultBySideCamera_IsTheSideImageAfterInit()
    {
        UnInit();
        Assert.Equal(JsonValueKind.Null, Json("api/Capture/SoleResultBySideCamera").ValueKind);

        Init();
        Assert.Equal((320, 240), BmpSize(Convert.FromBase64String(Json("api/Capture/SoleResultBySideCamera").GetString()!)));
    }

    [Fact]
    public void Parameters_AreSetInRangeReadBackAndReset()
    {
        // Exposure 250 and brightness -10 are accepted; contrast 101 is above the maximum of 100
        // read below, so the answer is false; a string body cannot bind to an int and gives 400.
        Assert.True(Patch("api/Capture/Exposure", 250));
        Assert.True(Patch("api/Capture/Brightness", -10));
        Assert.False(Patch("api/Capture/Contrast", 101));
        Assert.Equal(HttpStatusCode.BadRequest, Http.PatchAsJsonAsync("api/Capture/Exposure", "abc").Result.StatusCode);
        var read = Json("api/Capture/Parameter");
        Assert.True(read.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(250, read.GetProperty("currentExposure").GetInt32());
        Assert.Equal(10000, read.GetProperty("maxExposure").GetInt32());
        Assert.Equal(-10, read.GetProperty("currentBrightness").GetInt32());
        Assert.Equal(-64, read.GetProperty("minBrightness").GetInt32());
        // The refused 101 left contrast at 50.
        Assert.Equal(50, read.GetProperty("currentContrast").GetInt32());
        Assert.Equal(100, read.GetProperty("maxContrast").GetInt32());
        // The version string must equal the service assembly's version.
        Assert.Equal(typeof(IxviRix.Service.Services.CaptureService).Assembly.GetName().Version!.ToString(), read.GetProperty("version").GetString());

        // Reset answers with the new parameters, exposure 100 and brightness 0, and a fresh read
        // agrees.
        var reset = Http.PostAsync("api/Capture/ResetParameter", null).Result.Content.ReadFromJsonAsync<JsonElement>().Result;
        Assert.Equal(100, reset.GetProperty("currentExposure").GetInt32());
        Assert.Equal(0, reset.GetProperty("currentBrightness").GetInt32());
        Assert.Equal(100, Json("api/Capture/Parameter").GetProperty("currentExposure").GetInt32());
    }

    [Fact]
    public void ClearAndExit_AnswerTrue()
    {
        Init();
        // Compares the raw body text, so the answer must be the bare JSON literal true.
        Assert.Equal("true", Http.PostAsync("api/Capture/Clear", null).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal("true", Http.PostAsync("api/Capture/Exit", null).Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public async Task ChatHub_BroadcastsToEveryClient()
    {
        // One completion source per client, completed by the first ReceiveMessage it gets;
        // TrySetResult ignores any later message.
        var received = new[] { new TaskCompletionSource<string>(), new TaskCompletionSource<string>() };
        var connections = received.Select(r =>
        {
            var connection = new HubConnectionBuilder().WithUrl(new Uri(Http.BaseAddress!, "chatHub")).Build();
            connection.On<string, string>("ReceiveMessage", (user, message) => r.TrySetResult($"{user}: {message}"));
            return connection;
        }).ToArray();
        foreach (var connection in connections)
            await connection.StartAsync();

        // Only the first connection sends, yet both must receive it, the sender included.
        await connections[0].InvokeAsync("SendMessage", "desk", "hello");

        foreach (var r in received)
            Assert.StartsWith("desk: hello", await r.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        foreach (var connection in connections)
            await connection.DisposeAsync();
    }

    [Fact]
    public void Swagger_ListsTheCaptureOperationsUnderItsTitle()
    {
        var doc = Json("swagger/v1/swagger.json");
        Assert.Equal("嫌疑人采集系统Api文档", doc.GetProperty("info").GetProperty("title").GetString());
        var paths = doc.GetProperty("paths").EnumerateObject().Select(p => p.Name).ToList();
        Assert.Contains("/api/Capture/Preview", paths);
        Assert.Contains("/api/Capture/Exposure", paths);
        // Exactly 13 paths lie under /api/Capture/, so adding or removing a capture endpoint
        // changes this count.
        Assert.Equal(13, paths.Count(p => p.StartsWith("/api/Capture/")));
    }

    [Fact]
    public void MissingPlaceholder_GivesA500JsonAnswer()
    {
        var image = Path.Combine(AppContext.BaseDirectory, "noConnectImage.jpg");
        // Hiding the placeholder makes Preview throw; the finally block moves it back so other
        // tests still find it.
        File.Move(image, image + ".away");
        try
        {
            // Uses a second host started on its own port, not the shared client; the expected text
            // matches the ExceptionFilter 500 message.
            var answer = Api.Start().GetAsync("api/Capture/Preview").Result;
            Assert.Equal(HttpStatusCode.InternalServerError, answer.StatusCode);
            Assert.Equal("内部错误,未处理的异常。", answer.Content.ReadFromJsonAsync<string>().Result);
        }
        finally
        {
            File.Move(image + ".away", image);
        }
    }

    [Fact]
    public void Camera_ReportsCaptureErrorsScoresAndFootSizesFromTheSdk()
    {
        var services = new ServiceCollection();
        services.AddCamera();
        var provider = services.BuildServiceProvider();
        var camera = provider.GetRequiredService<ICamera>();
        // Two resolves give the same instance, so AddCamera registers one shared camera.
        Assert.Same(camera, provider.GetRequiredService<ICamera>());

        Assert.True(camera.UnInit());
        Assert.False(camera.CaptureResultImages());
        // Before Init both error getters report code 1 with a message; after a capture the sole
        // error is code 0.
        Assert.Equal((1, "device not initialised"), camera.GetSoleCaptureError());
        Assert.Equal((1, "device not initialised"), camera.GetVampCaptureError());

        Assert.True(camera.Init());
        Assert.True(camera.InverseBackground());
        Assert.True(camera.CaptureResultImages());
        Assert.Equal((0, "ok"), camera.GetSoleCaptureError());
        // Sole and vamp scores add up to 100, the foot length lies between 200 and 300, and the
        // widths fall from front to arch to back.
        Assert.Equal(100, camera.GetSoleCaptureScore() + camera.GetVampCaptureScore());
        Assert.InRange(camera.GetFootLength(), 200f, 300f);
        Assert.True(camera.GetFrontFootWidth() > camera.GetArchFootWidth());
        Assert.True(camera.GetArchFootWidth() > camera.GetBackFootWidth());
        Assert.True(camera.InverseBackground());
    }
}
