/*
 * Sets up the Avalonia application: Initialize loads the XAML markup, then
 * OnFrameworkInitializationCompleted, for a classic desktop lifetime only, creates the main window
 * bound to a new MainWindowViewModel before the base call runs.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Lanviro.Avalonia.Trayer.ViewModels;
using Lanviro.Avalonia.Trayer.Views;

namespace Lanviro.Avalonia.Trayer
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Any other lifetime gets no window from this method.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainWindow
                {
                    DataContext = new MainWindowViewModel(),
                };
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
