/*
 * Holds shared constants: radius sizes from 4 up to a 24 pill, plus enums for play context and app
 * section.
 */
namespace DorveVio.Core;

public static class Radius
{
    public const double Xs = 4;
    public const double Sm = 8;
    public const double Md = 10;
    public const double Lg = 12;
    public const double Xl = 14;
    public const double Pill = 24;
}

public enum PlayContext
{
    None,
    Live,
    Movie,
    Series,
}

public enum Section
{
    Home,
    Live,
    Movies,
    Series,
    Favorites,
    Settings
}
