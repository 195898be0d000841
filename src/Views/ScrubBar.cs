/*
 * Shows elapsed and total time on either side of a bar whose fill and knob mark a fraction of the
 * bar width. Update stores the playback fraction and time texts. While the user drags, the pointer
 * is captured, the knob follows the pointer through Drag, and Seek is raised with the dragged
 * fraction on release. Layout converts whichever fraction applies into pixel widths and reruns on
 * resize.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using DorveVio.Controls;
using DorveVio.Core;

namespace DorveVio.Views;

/// <summary>
/// Scrub bar – current·track·total, draggable, knob drawn at drag or current.
/// </summary>
public sealed class ScrubBar : UserControl
{
    private readonly TextBlock _cur, _total;
    private readonly Border _track, _fill, _knob;   // _fill.Width = fraction·barWidth
    private readonly Panel _bar;
    private bool _dragging;
    /// <summary>
    /// _pos comes from Update and _dragPos from the pointer. Layout uses _dragPos only while a drag
    /// is in progress.
    /// </summary>
    private float _pos, _dragPos;
    /// <summary>
    /// Raised once per press and release, with a fraction clamped to 0..1. It is not raised during
    /// movement.
    /// </summary>
    public event Action<float>? Seek;

    public ScrubBar()
    {
        _cur = UI.Do(UI.Text("0:00", 11, FontWeight.SemiBold), t => { t.FontFamily = UI.Mono; t.Width = 52; t.TextAlignment = TextAlignment.Right; });
        _total = UI.Do(UI.Text("--:--", 11, FontWeight.SemiBold, Palette.White(0.7)), t => { t.FontFamily = UI.Mono; t.Width = 52; });
        _track = new Border { Height = 4, CornerRadius = new CornerRadius(2), Background = Palette.White(0.25), VerticalAlignment = VerticalAlignment.Center };
        _fill = new Border { Height = 4, CornerRadius = new CornerRadius(2), Background = Palette.Brush(Palette.Purple), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
        _knob = new Border
        {
            Width = 12, Height = 12, CornerRadius = new CornerRadius(6),
            Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
            BoxShadow = UI.Shadow(0, 2, 0.3)
        };
        _bar = new Panel { Height = 16, Background = Brushes.Transparent, Cursor = UI.Hand };
        _bar.Children.Add(_track); _bar.Children.Add(_fill); _bar.Children.Add(_knob);
        // Capture keeps move and release events arriving after the pointer leaves the bar. Calling
        // Drag on press makes a plain click jump to that spot.
        _bar.PointerPressed += (_, e) => { _dragging = true; e.Pointer.Capture(_bar); Drag(e.GetPosition(_bar).X); e.Handled = true; };
        _bar.PointerMoved += (_, e) => { if (_dragging) Drag(e.GetPosition(_bar).X); };
        _bar.PointerReleased += (_, e) =>
        {
            // A release without a preceding press on the bar is ignored.
            if (!_dragging) return;
            _dragging = false; e.Pointer.Capture(null);
            Seek?.Invoke(_dragPos);
        };
        // Fill and knob sizes are absolute pixels, so they must be recomputed when the bar width
        // changes.
        _bar.SizeChanged += (_, _) => Layout();
        Content = UI.Cols("Auto,*,Auto",
            UI.CenterV(_cur), UI.Pad(_bar, 10, 0), UI.CenterV(_total));
    }

    private void Drag(double x)
    {
        // The floor of 1 avoids dividing by zero before the first layout. For example, w=200 and
        // x=250 give 1.25, which is clamped to 1.
        double w = Math.Max(1, _bar.Bounds.Width);
        _dragPos = (float)Math.Clamp(x / w, 0, 1);
        Layout();
    }

    public void Update(float position, int cur, int total)
    {
        _pos = position;
        _cur.Text = Format.FormatTime(cur);
        _total.Text = total > 0 ? Format.FormatTime(total) : "--:--";
        // Skipping layout during a drag stops playback ticks from pulling the knob back. After
        // release the knob stays at the dragged spot until the next Update or resize.
        if (!_dragging) Layout();
    }

    private void Layout()
    {
        double w = _bar.Bounds.Width;
        float p = _dragging ? _dragPos : _pos;
        _fill.Width = Math.Max(0, w * p);
        // The knob is 12 wide, so subtracting 6 centres it on the fill's end. For example, w=200
        // and p=0.5 give a fill of 100 and a margin of 94. Near p=0, Max keeps the margin at 0.
        _knob.Margin = new Thickness(Math.Max(0, w * p - 6), 0, 0, 0);
    }
}
