using Serilog;

namespace Lanviro.Avalonia.Trayer
{
    /// <summary>
    /// Passes the updater's log messages to Serilog.
    /// </summary>
    public class SerilogWriter : NetSparkleUpdater.Interfaces.ILogger
    {
        public void PrintMessage(string message, params object[] arguments)
        {
            Log.Information(message, arguments);
        }
    }
}
