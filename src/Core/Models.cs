using System.Text.Json.Serialization;

namespace DorveVio.Core;

// The service's answers, as Api reads them.

/// <summary>The auth API's token pair (snake_case).</summary>
public sealed record LoginResponse(
    [property: JsonPropertyName("access_token")] string? AccessToken,
    [property: JsonPropertyName("refresh_token")] string? RefreshToken);

public sealed record ApiChannel(string Id, string Name);

public sealed record ChannelsResponse(List<ApiChannel>? Channels);

public sealed record ContentMetadata(bool Found, string? Title, string? Overview);

public sealed record WatchlistCheck(bool IsOnWatchlist);

public sealed record WatchlistToggle(bool Added);
