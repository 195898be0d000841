/*
 * Static helpers for building Avalonia views in code: small factories for text, shadows and column
 * grids, and fluent setters that change a control and return it, so a whole view can be written as
 * one nested expression.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace DorveVio.Controls;

/// <summary>
/// Helpers for building views in code.
/// </summary>
public static class UI
{
    /// <summary>
    /// Avalonia tries the families in this comma-separated list in order and uses the first one
    /// installed.
    /// </summary>
    public static readonly FontFamily Mono = new("Cascadia Mono,Consolas,Menlo,monospace");

    public static Cursor Hand => new(StandardCursorType.Hand);

    public static T Do<T>(T obj, Action<T> action)
    {
        action(obj);
        return obj;
    }

    public static TextBlock Text(string text, double size, FontWeight weight, IBrush? brush = null)
        => new() { Text = text, FontSize = size, FontWeight = weight, Foreground = brush ?? Brushes.White };

    /// <summary>
    /// Opacity runs from 0 to 1 and is scaled to the alpha byte: 0.5 gives 127, as the cast drops
    /// the fraction of 127.5.
    /// </summary>
    public static BoxShadows Shadow(double x, double y, double opacity)
        => new(new BoxShadow { OffsetX = x, OffsetY = y, Blur = 4, Color = Color.FromArgb((byte)(opacity * 255), 0, 0, 0) });

    /// <summary>A Grid with the given columns, one child to a column in order.</summary>
    public static Grid Cols(string columns, params Control[] children)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
        for (int i = 0; i < children.Length; i++)
        {
            Grid.SetColumn(children[i], i);
            grid.Children.Add(children[i]);
        }
        return grid;
    }

    public static T CenterV<T>(T control) where T : Control
    {
        control.VerticalAlignment = VerticalAlignment.Center;
        return control;
    }

    public static T Pad<T>(T control, double h, double v) where T : Control
    {
        control.Margin = new Thickness(h, v);
        return control;
    }
}
