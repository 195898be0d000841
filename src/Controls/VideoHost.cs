using Avalonia;
using Avalonia.Controls;

namespace DorveVio.Controls;

// A Decorator that the shared VideoSurface gets reparented into. Decorator has a single
// Child, so there's only ever one place the surface can live. Re-claims on every attach
// so it always follows the currently-visible host.
public sealed class VideoHost : Decorator
{
    public VideoHost()
    {
        AttachedToVisualTree += (_, _) => Claim();
    }

    public void Claim()
    {
        var surface = VideoSurface.Shared;
        // Already hosted here, so re-attaching this host leaves the surface and its playback
        // untouched.
        if (ReferenceEquals(surface.Parent, this)) return;

        // Detach from wherever it currently lives before adopting it here.
        if (surface.Parent is Decorator otherDecorator)
            otherDecorator.Child = null;
        else if (surface.Parent is Panel otherPanel)
            otherPanel.Children.Remove(surface);

        // Safe only after the detach above, since a control with a parent cannot be adopted again.
        Child = surface;
    }
}
