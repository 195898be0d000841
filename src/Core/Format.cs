namespace DorveVio.Core;

public static class Format
{
    /// <summary>m:ss under an hour, h:mm:ss from an hour on.</summary>
    public static string FormatTime(int seconds) => seconds >= 3600
        ? $"{seconds / 3600}:{seconds / 60 % 60:00}:{seconds % 60:00}"
        : $"{seconds / 60}:{seconds % 60:00}";
}
