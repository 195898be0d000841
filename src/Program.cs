/*
 * Sets up the Avalonia application: App applies the Fluent theme in its dark variant and, under a
 * desktop lifetime, opens the main window with the video host and the scrub bar, and Main starts
 * that desktop lifetime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using DorveVio.Controls;
using DorveVio.Views;

namespace DorveVio;

public sealed class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        RequestedThemeVariant = ThemeVariant.Dark;
    }

    /// <summary>
    /// Under any lifetime other than classic desktop no window is created. The Panel lays both
    /// children in one cell, so the bar, added second, draws over the video.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        // The main window is the player area: the video fills it, the scrub bar lies along its
        // bottom.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new Window
            {
                Title = "DorveVio", Width = 960, Height = 540,
                Content = new Panel
                {
                    Children =
                    {
                        new VideoHost(),
                        UI.Pad(new ScrubBar { VerticalAlignment = VerticalAlignment.Bottom }, 12, 12),
                    },
                },
            };
        base.OnFrameworkInitializationCompleted();
    }
}

public static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect();
}
