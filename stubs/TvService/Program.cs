// Stand-in for DorveVio's TV service, which cannot be reached from here. It serves the calls that
// src/Core/Api.cs makes, from data.json and its own state in memory: one account, whose refresh
// token is in data.json; access tokens are issued only by refresh, and each refresh token is
// spent when used.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).RootElement;
var channels = data.GetProperty("channels").Deserialize<List<Channel>>(JsonSerializerOptions.Web)!;
var titles = data.GetProperty("titles").Deserialize<List<Show>>(JsonSerializerOptions.Web)!;
var refreshTokens = new ConcurrentDictionary<string, bool> { [data.GetProperty("refreshToken").GetString()!] = true };
var accessTokens = new ConcurrentDictionary<string, bool>();
var watchlist = new ConcurrentDictionary<string, bool>();
string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/api/auth/v1/auth/refresh", (RefreshRequest body) =>
{
    if (body.refresh_token == null || !refreshTokens.TryRemove(body.refresh_token, out _)) return Results.Unauthorized();
    var tokens = new { access_token = NewToken(), refresh_token = NewToken() };
    accessTokens[tokens.access_token] = true;
    refreshTokens[tokens.refresh_token] = true;
    return Results.Ok(tokens);
});

var user = app.MapGroup("/api/user/v1").AddEndpointFilter(async (context, next) =>
{
    var header = context.HttpContext.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && accessTokens.ContainsKey(header[7..]) ? await next(context) : Results.Unauthorized();
});

user.MapGet("/channels", (string? q, int? page, int? limit) =>
{
    var found = channels.Where(c => q == null || c.Name.Contains(q, StringComparison.OrdinalIgnoreCase));
    if (limit > 0) found = found.Skip((Math.Max(page ?? 1, 1) - 1) * limit.Value).Take(limit.Value);
    return new { channels = found };
});

user.MapGet("/content/metadata", (string title) =>
    titles.FirstOrDefault(t => t.Title.Equals(title, StringComparison.OrdinalIgnoreCase)) is { } t
        ? Results.Ok(new { found = true, title = t.Title, overview = t.Overview })
        : Results.Ok(new { found = false }));

user.MapGet("/users/watchlist/check", (string id) => new { isOnWatchlist = watchlist.ContainsKey(id) });

user.MapPost("/users/watchlist", (WatchlistItem item) =>
    new { added = !watchlist.TryRemove(item.Id, out _) && watchlist.TryAdd(item.Id, true) });

app.Run();

record Channel(string Id, string Name);
record Show(string Title, string Overview);
record RefreshRequest(string? refresh_token);
record WatchlistItem(string Id);
