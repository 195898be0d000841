using System.Text.Json;

namespace DorveVio.Core;

/// <summary>
/// The signed-in account's tokens, kept across runs in DorveVio/session.json under the user's
/// application-data folder and read back on first use.
/// </summary>
public static class Session
{
    private sealed record Tokens(string? AccessToken, string? RefreshToken);

    private static Tokens? _tokens;

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorveVio", "session.json");

    private static Tokens Current => _tokens ??= Load();

    public static string? AccessToken => Current.AccessToken;
    public static string? RefreshToken => Current.RefreshToken;

    private static Tokens Load()
    {
        // A missing or unreadable file means no account is signed in.
        try { return JsonSerializer.Deserialize<Tokens>(File.ReadAllText(FilePath), Api.Json) ?? new(null, null); }
        catch { return new(null, null); }
    }

    public static void SaveTokensSilently(string access, string refresh)
    {
        _tokens = new(access, refresh);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(_tokens, Api.Json));
    }

    public static void Logout()
    {
        _tokens = new(null, null);
        if (File.Exists(FilePath)) File.Delete(FilePath);
    }
}
