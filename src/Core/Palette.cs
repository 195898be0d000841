using Avalonia.Media;

namespace DorveVio.Core;

/// <summary>
/// The colours.
/// </summary>
public static class Palette
{
    public static readonly Color Purple = Color.FromRgb(0x8B, 0x5C, 0xF6);

    /// <summary>White at the given opacity.</summary>
    public static IBrush White(double alpha) => new SolidColorBrush(Colors.White, alpha);

    public static IBrush Brush(Color color) => new SolidColorBrush(color);
}
