using Avalonia.Controls;
using Avalonia.Media;

namespace DorveVio.Controls;

// Stand-in for the video renderer: no player backend is part of this program, so the one shared
// surface is a plain black area that the VideoHost attached last adopts.
public sealed class VideoSurface : Border
{
    public static VideoSurface Shared { get; } = new();

    private VideoSurface() => Background = Brushes.Black;
}
