using Avalonia;
using Embed.WebApi;
using Serilog;
using System;
using System.Threading;

namespace Lanviro.Avalonia.Trayer
{
    public class Program
    {
        /// <summary>
        /// Starts the web API beside the window; WebAPIInit.Init blocks while the API runs.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            IAspNetCoreInit webApi = new WebAPIInit();
            new Thread(webApi.Init) { IsBackground = true }.Start();
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
    }
}
