// Stand-in for the NetSparkle update packages, which no registry here serves. It holds only what
// the program calls: it reads a Sparkle RSS appcast (items, enclosure url and sparkle:version),
// compares it with the running program's version, raises the events, downloads the enclosure
// when asked for an unattended update and shows a plain window naming the update. It checks no
// signature and installs nothing.
using System.Reflection;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.Avalonia;

namespace NetSparkleUpdater
{
    public class AppCastItem
    {
        public string AppName { get; set; }

        public string Version { get; set; }

        public string DownloadLink { get; set; }
    }

    public class UpdateInfo
    {
        public UpdateStatus Status { get; set; }
    }

    public class SparkleUpdater
    {
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private static readonly HttpClient Http = new();
        private readonly string _appcastUrl;
        private List<AppCastItem> _updates = new();

        public SparkleUpdater(string appcastUrl, Ed25519Checker signatureVerifier)
        {
            _appcastUrl = appcastUrl;
        }

        public event EventHandler<UpdateDetectedEventArgs> UpdateDetected;

        public event EventHandler<UpdateStatus> UpdateCheckFinished;

        public UIFactory UIFactory { get; set; }

        public bool ShowsUIOnMainThread { get; set; }

        public string TmpDownloadFilePath { get; set; }

        public bool RelaunchAfterUpdate { get; set; }

        public string RestartExecutableName { get; set; }

        public string RelaunchAfterUpdateCommandPrefix { get; set; }

        public ILogger LogWriter { get; set; }

        /// <summary>
        /// The ignoreSkippedVersions argument is never read, so no version is ever skipped; the
        /// library's updater uses it to decide whether versions the user chose to skip are still
        /// offered.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdatesQuietly(bool ignoreSkippedVersions)
        {
            var info = new UpdateInfo { Status = UpdateStatus.CouldNotDetermine };
            try
            {
                var current = Assembly.GetEntryAssembly().GetName().Version;
                LogWriter?.PrintMessage("Checking {0} for a version newer than {1}", _appcastUrl, current);
                var channel = XDocument.Parse(await Http.GetStringAsync(_appcastUrl)).Root.Element("channel");
                _updates = channel.Elements("item").Select(item => item.Element("enclosure"))
                    .Where(enclosure => enclosure != null)
                    .Select(enclosure => new AppCastItem
                    {
                        AppName = (string)channel.Element("title"),
                        Version = (string)enclosure.Attribute(Sparkle + "version"),
                        DownloadLink = (string)enclosure.Attribute("url"),
                    })
                    .Where(item => System.Version.TryParse(item.Version, out var version) && version > current)
                    .OrderByDescending(item => System.Version.Parse(item.Version))
                    .ToList();
                info.Status = _updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable;
                if (_updates.Count > 0)
                {
                    var detected = new UpdateDetectedEventArgs { AppCastItems = _updates };
                    UpdateDetected?.Invoke(this, detected);
                    if (detected.NextAction == NextUpdateAction.PerformUpdateUnattended)
                    {
                        var link = _updates[0].DownloadLink;
                        var file = Path.Combine(TmpDownloadFilePath ?? Path.GetTempPath(), Path.GetFileName(new Uri(link).LocalPath));
                        await File.WriteAllBytesAsync(file, await Http.GetByteArrayAsync(link));
                        LogWriter?.PrintMessage("Downloaded {0} to {1}; nothing is installed", link, file);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter?.PrintMessage("Update check at {0} failed: {1}", _appcastUrl, ex.Message);
            }
            UpdateCheckFinished?.Invoke(this, info.Status);
            return info;
        }

        /// <summary>
        /// The isUpdateAlreadyDownloaded argument is ignored and the window names only the newest
        /// item, whereas the library's update window also shows release notes and lets the user
        /// download or skip.
        /// </summary>
        public void ShowUpdateNeededUI(bool isUpdateAlreadyDownloaded)
        {
            if (_updates.Count == 0)
                return;
            var item = _updates[0];
            if (ShowsUIOnMainThread)
                Dispatcher.UIThread.Post(() => UIFactory.ShowUpdateWindow(item));
            else
                UIFactory.ShowUpdateWindow(item);
        }
    }
}

namespace NetSparkleUpdater.Enums
{
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        CouldNotDetermine,
    }

    public enum NextUpdateAction
    {
        ShowStandardUserInterface,
        PerformUpdateUnattended,
    }

    public enum SecurityMode
    {
        Strict,
    }
}

namespace NetSparkleUpdater.Events
{
    public class UpdateDetectedEventArgs : EventArgs
    {
        public List<AppCastItem> AppCastItems { get; set; }

        public NextUpdateAction NextAction { get; set; }
    }
}

namespace NetSparkleUpdater.Interfaces
{
    public interface ILogger
    {
        void PrintMessage(string message, params object[] arguments);
    }
}

namespace NetSparkleUpdater.SignatureVerifiers
{
    /// <summary>
    /// Takes the signature settings and checks nothing.
    /// </summary>
    public class Ed25519Checker
    {
        public Ed25519Checker(SecurityMode mode, string publicKey, string publicKeyFile)
        {
        }
    }
}

namespace NetSparkleUpdater.UI.Avalonia
{
    public class UIFactory
    {
        private readonly WindowIcon _icon;

        /// <summary>
        /// Both text arguments are dropped; the library uses them to format the release notes,
        /// which this stub never shows.
        /// </summary>
        public UIFactory(WindowIcon icon, string separatorTemplate, string headerAddition)
        {
            _icon = icon;
        }

        internal void ShowUpdateWindow(AppCastItem item)
        {
            new Window
            {
                Title = "Update available",
                Icon = _icon,
                Width = 420,
                Height = 120,
                Content = new TextBlock
                {
                    Text = $"{item.AppName} {item.Version} is available: {item.DownloadLink}",
                    Margin = new Thickness(16),
                    TextWrapping = TextWrapping.Wrap,
                },
            }.Show();
        }
    }
}
