/*
 * Sets up and runs update checking for the main window. When the USE_AUTOUPDATE app setting is
 * "true" in any letter case, the constructor builds a NetSparkle updater for the configured
 * appcast URL, which verifies updates with an Ed25519 key file in strict mode. On open, the window
 * sets its greeting, runs a quiet update check if updating is enabled, and shows the update UI
 * when an update is available. It then hides itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Lanviro.Avalonia.Trayer.ViewModels;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.Avalonia;
using Serilog;
using Serilog.Events;
using System;
using System.Configuration;
using System.Reflection;

namespace Lanviro.Avalonia.Trayer.Views;

public partial class MainWindow : Window
{
    SparkleUpdater _sparkle;
    string appCastUrl = ConfigurationManager.AppSettings["APPCAST_URL"];
    private string isNeedUpdate = ConfigurationManager.AppSettings["USE_AUTOUPDATE"];
    public MainWindow()
    {
        Opened += MainWindow_Opened;
        InitializeComponent();
        var loc = Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName;
        // A missing setting or any other value leaves _sparkle null, so MainWindow_Opened repeats
        // this exact test before using it.
        if (!string.IsNullOrEmpty(isNeedUpdate) && isNeedUpdate.ToLower() == "true")
        {
            _sparkle = new SparkleUpdater(appCastUrl,
                     new Ed25519Checker(SecurityMode.Strict, null, "NetSparkle_Ed25519.pub"))
            {
                UIFactory = new UIFactory(Icon, "",""),
                ShowsUIOnMainThread = true
            };
            Log.Information("app root path " + AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
            // Update downloads are written into the application's base directory.
            _sparkle.TmpDownloadFilePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            _sparkle.UpdateDetected += _sparkle_UpdateDetected;
            _sparkle.UpdateCheckFinished += _sparkle_UpdateCheckFinished;
            _sparkle.RelaunchAfterUpdate = false;
            _sparkle.RestartExecutableName = "Lanviro.Avalonia.Trayer";//执行文件名称
            _sparkle.RelaunchAfterUpdateCommandPrefix = "./";

            // enable logging (optional)
            _sparkle.LogWriter = new SerilogWriter();
        }
    }

    private async void MainWindow_Opened(object sender, System.EventArgs e)
    {
        (DataContext as MainWindowViewModel).Greeting = "Lanviro Client Host Opened.";
        if (!string.IsNullOrEmpty(isNeedUpdate) && isNeedUpdate.ToLower() == "true")
        {
            UpdateInfo updates = await _sparkle.CheckForUpdatesQuietly(false);
            Log.Information($"手动升级状态检查：{updates.Status}");
            if (updates.Status == UpdateStatus.UpdateAvailable)
            {
                _sparkle.ShowUpdateNeededUI(false);
            }
        }
        // The window is hidden after the check whether or not updating is enabled.
        Hide();
    }

    private void _sparkle_UpdateCheckFinished(object sender, UpdateStatus status)
    {
    }

    private void _sparkle_UpdateDetected(object sender, UpdateDetectedEventArgs e)
    {
        // Only the first appcast item is logged; choosing PerformUpdateUnattended asks NetSparkle
        // to install without prompting.
        Log.Information("发现可用更新 " + e.AppCastItems[0].AppName + " " + e.AppCastItems[0].Version);
        e.NextAction = NextUpdateAction.PerformUpdateUnattended;
    }
}
