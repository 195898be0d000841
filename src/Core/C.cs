using Avalonia.Media;

namespace DorveVio.Core;

/// <summary>
/// The colours.
/// </summary>
public static class C
{
    public static readonly Color Purple = Color.FromRgb(0x8B, 0x5C, 0xF6);

    /// <summary>White at the given opacity.</summary>
    public static IBrush W(double alpha) => new SolidColorBrush(Colors.White, alpha);

    public static IBrush B(Color color) => new SolidColorBrush(color);
}
