/*
 * Headless UI tests for the player: the startup window, ScrubBar's labels, fill, knob and seek
 * events, and how VideoHost takes over the one shared VideoSurface. The assembly attribute makes
 * Avalonia.Headless.XUnit build the app from PlayerTests.BuildAvaloniaApp, that is App on the
 * headless platform. Each fact shows its control in a small window so that layout gives the parts
 * real bounds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using DorveVio.Controls;
using DorveVio.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(DorveVio.Tests.PlayerTests))]

namespace DorveVio.Tests;

public class PlayerTests
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private static T Shown<T>(T content) where T : Control
    {
        new Window { Width = 400, Height = 100, Content = content }.Show();
        return content;
    }

    // The bar's time labels, and the strip whose children are track, fill and knob.
    private static (TextBlock cur, TextBlock total, Panel bar) Parts(ScrubBar scrub)
    {
        var texts = scrub.GetVisualDescendants().OfType<TextBlock>().ToList();
        // Relies on the label order in the visual tree and on exactly one Panel being 16 high;
        // Single throws otherwise.
        return (texts[0], texts[^1], scrub.GetVisualDescendants().OfType<Panel>().Single(p => p.Height == 16));
    }

    [AvaloniaFact]
    public void StartShowsVideoWithScrubBar()
    {
        var desktop = new ClassicDesktopStyleApplicationLifetime();
        new App { ApplicationLifetime = desktop }.OnFrameworkInitializationCompleted();
        desktop.MainWindow!.Show();

        var host = desktop.MainWindow.GetVisualDescendants().OfType<VideoHost>().Single();
        Assert.Same(VideoSurface.Shared, host.Child);
        Assert.Single(desktop.MainWindow.GetVisualDescendants().OfType<ScrubBar>());
    }

    [AvaloniaFact]
    public void UpdateSetsLabelsAndFill()
    {
        var scrub = Shown(new ScrubBar());
        var (cur, total, bar) = Parts(scrub);

        // 65 s formats as 1:05, and 3700 s as 1 hour, 3700 / 60 % 60 = 1 minute and 3700 % 60 = 40
        // seconds, that is 1:01:40; the fill, child 1 of the bar, spans a quarter of its width.
        scrub.Update(0.25f, 65, 3700);
        Assert.Equal(("1:05", "1:01:40"), (cur.Text, total.Text));
        Assert.Equal(bar.Bounds.Width * 0.25, bar.Children[1].Width, 3);

        scrub.Update(0, 0, 0);
        Assert.Equal(("0:00", "--:--"), (cur.Text, total.Text));
    }

    [AvaloniaFact]
    public void DragSeeksOnceOnReleaseClampedToTheBar()
    {
        var scrub = Shown(new ScrubBar());
        var (cur, _, bar) = Parts(scrub);
        var window = (Window)scrub.GetVisualRoot()!;
        var w = bar.Bounds.Width;
        // Converts an x on the bar to window coordinates, at y 8, the middle of the 16-high strip.
        Point At(double x) => bar.TranslatePoint(new Point(x, 8), window)!.Value;
        var seeks = new List<float>();
        scrub.Seek += seeks.Add;

        window.MouseDown(At(w / 4), MouseButton.Left);
        window.MouseMove(At(w / 2));
        // An update during the drag changes the time label but not the knob, whose left margin
        // stays at the pointer's x less 6.
        scrub.Update(0.9f, 10, 100);
        Assert.Equal("0:10", cur.Text);
        Assert.Equal(w / 2 - 6, bar.Children[2].Margin.Left, 3);
        Assert.Empty(seeks);
        window.MouseMove(At(w + 50));
        window.MouseUp(At(w + 50), MouseButton.Left);
        Assert.Equal(new[] { 1f }, seeks);

        window.MouseDown(At(w / 2), MouseButton.Left);
        window.MouseMove(At(-50));
        window.MouseUp(At(-50), MouseButton.Left);
        Assert.Equal(new[] { 1f, 0f }, seeks);
    }

    [AvaloniaFact]
    public void VideoHostClaimsTheSharedSurface()
    {
        var panel = new Panel { Children = { VideoSurface.Shared } };
        var first = Shown(new VideoHost());
        Assert.Same(first, VideoSurface.Shared.Parent);
        Assert.Empty(panel.Children);

        var second = Shown(new VideoHost());
        Assert.Same(second, VideoSurface.Shared.Parent);
        Assert.Null(first.Child);

        second.Claim();
        Assert.Same(second, VideoSurface.Shared.Parent);
    }
}
