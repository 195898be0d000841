/*
 * Sends HTTP requests to BaseUrl through one shared HttpClient, serializing bodies as JSON and
 * attaching the Session access token as a bearer header when auth is requested. Get, Post and
 * TryGet go through Send and then Deserialize, and the endpoint helpers below build paths and
 * queries on top of them. On a first 401 for an authenticated call, Send asks RefreshIfNeeded,
 * which hands all concurrent callers one shared refresh task, and replays the request once if new
 * tokens were saved. Otherwise it logs the session out and throws ApiException. Any other
 * non-success status becomes an ApiException carrying the response body and the status code.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorveVio.Core;

/// <summary>
/// Carries an ApiErrorKind plus the HTTP status, which is 0 when no response status applies, such
/// as the NoData case in Deserialize.
/// </summary>
public sealed class ApiException(ApiErrorKind kind, string message, int status = 0)
    : Exception(message)
{
    public ApiErrorKind Kind { get; } = kind;
    public int Status { get; } = status;
}

/// <summary>
/// API client – uniform JSON/auth/timeout/401-refresh.
/// </summary>
public static class Api
{
    /// <summary>
    /// Read once when the type initializes. Endpoints are appended by plain concatenation, so every
    /// endpoint must start with "/".
    /// </summary>
    public static readonly string BaseUrl =
        Environment.GetEnvironmentVariable("DORVEVIO_API_URL") ?? "https://www.tvservice.example";

    /// <summary>API deserialization options: web defaults with number-as-string.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    private static readonly HttpClient Http = CreateClient();

    private static HttpClient CreateClient()
    {
        // PooledConnectionLifetime limits how long a pooled connection is reused before a new one
        // is opened.
        var handler = new SocketsHttpHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        };
        // The timeout covers every request, refresh included. An expired timeout surfaces as a
        // TaskCanceledException, which is an OperationCanceledException, so TryGet rethrows it
        // instead of returning null.
        var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(40) };
        client.DefaultRequestHeaders.Add("X-Device-Platform", "windows");
        client.DefaultRequestHeaders.Add("X-Device-Fingerprint", "windows-native-v1");
        client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        return client;
    }

    /// <summary>
    /// Escapes a single query value, so characters such as "&amp;" or spaces in a title or id
    /// cannot split the query string.
    /// </summary>
    public static string Enc(string s) => Uri.EscapeDataString(s);

    // ---------------- Public API ----------------

    public static async Task<T> Get<T>(string endpoint, bool auth = true, CancellationToken ct = default)
    {
        var data = await Send("GET", endpoint, null, auth, ct);
        return Deserialize<T>(data);
    }

    public static async Task<T> Post<T>(string endpoint, object? body, bool auth = true, CancellationToken ct = default)
    {
        var data = await Send("POST", endpoint, body, auth, ct);
        return Deserialize<T>(data);
    }

    /// <summary>“soft” – optional enrichments: at the caller, result == null || catch → null.</summary>
    public static async Task<T?> TryGet<T>(string endpoint, CancellationToken ct = default) where T : class
    {
        // Only cancellation propagates. Every other failure returns null, including ApiException
        // 401s, server errors and JSON errors. A 401 has already called Session.Logout inside Send
        // before it is swallowed here.
        try { return await Get<T>(endpoint, true, ct); }
        catch (OperationCanceledException) { throw; }
        catch { return null; }
    }

    private static T Deserialize<T>(byte[] data)
    {
        // The bytes are returned raw, without a JSON parse.
        if (typeof(T) == typeof(byte[])) return (T)(object)data;   // binary endpoints (e.g. event/log)
        // A body that is the JSON literal null deserializes to null and becomes a NoData
        // ApiException.
        return JsonSerializer.Deserialize<T>(data, Json)
               ?? throw new ApiException(ApiErrorKind.NoData, "boş yanıt");
    }

    public static async Task<byte[]> Send(string method, string endpoint, object? body,
        bool auth = true, CancellationToken ct = default, bool isRetry = false)
    {
        // The request message is disposed at the end of this call, so the retry recurses into Send
        // and builds a fresh one.
        using var req = new HttpRequestMessage(new HttpMethod(method), BaseUrl + endpoint);
        // A string body is sent as-is and must already be JSON. Anything else is serialized with
        // the Json options.
        if (body != null)
            req.Content = new StringContent(body is string s ? s : JsonSerializer.Serialize(body, Json),
                Encoding.UTF8, "application/json");
        if (auth)
        {
            // With no token the request goes out unauthenticated. A resulting 401 still enters the
            // refresh path below.
            var token = Session.AccessToken;
            if (token != null) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        using var res = await Http.SendAsync(req, ct);
        // The body is read before the status checks so error exceptions can carry it as their
        // message.
        var bytes = await res.Content.ReadAsByteArrayAsync(ct);

        // Refresh (under auth; first attempt only): one retry with the same request.
        if (res.StatusCode == HttpStatusCode.Unauthorized && auth && !isRetry)
        {
            // The retry passes isRetry: true. A second 401 then falls to the next branch, which
            // logs out and throws with the body.
            if (await RefreshIfNeeded()) return await Send(method, endpoint, body, auth, ct, isRetry: true);
            Session.Logout();
            throw new ApiException(ApiErrorKind.Unauthorized, "unauthorized", 401);
        }
        // Reached for a 401 on an unauthenticated call, which does not log out, or for a 401 on
        // the retry.
        if (res.StatusCode == HttpStatusCode.Unauthorized)
        {
            if (auth) Session.Logout();
            throw new ApiException(ApiErrorKind.Unauthorized, Encoding.UTF8.GetString(bytes), 401);
        }
        if (!res.IsSuccessStatusCode)
            throw new ApiException(ApiErrorKind.Server, Encoding.UTF8.GetString(bytes), (int)res.StatusCode);
        return bytes;
    }

    // ---------------- Refresh: at most one refresh at a time ----------------

    private static readonly object RefreshGate = new();
    private static Task<bool>? _ongoingRefresh;

    /// <summary>
    /// For example, if three requests get 401 at once, the first creates the refresh task and the
    /// other two receive the same task. All three await a single refresh call.
    /// </summary>
    private static Task<bool> RefreshIfNeeded()
    {
        lock (RefreshGate)
        {
            if (_ongoingRefresh != null) return _ongoingRefresh;
            // The continuation clears the field under the same lock, so a later 401 starts a fresh
            // refresh. A faulted or cancelled refresh yields false.
            _ongoingRefresh = PerformRefresh().ContinueWith(t =>
            {
                lock (RefreshGate) _ongoingRefresh = null;
                return t.IsCompletedSuccessfully && t.Result;
            });
            return _ongoingRefresh;
        }
    }

    private static async Task<bool> PerformRefresh()
    {
        var refresh = Session.RefreshToken;
        // With no refresh token, the caller logs the session out.
        if (string.IsNullOrEmpty(refresh)) return false;
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/auth/v1/auth/refresh");
            req.Content = new StringContent(JsonSerializer.Serialize(new { refresh_token = refresh }),
                Encoding.UTF8, "application/json");
            // This call bypasses Send, so it carries no bearer header and a 401 here cannot
            // recurse into another refresh.
            using var res = await Http.SendAsync(req);
            if (res.StatusCode != HttpStatusCode.OK) return false;
            var data = JsonSerializer.Deserialize<LoginResponse>(await res.Content.ReadAsStringAsync(), Json);
            // Tokens are saved only when both arrive.
            if (data?.AccessToken == null || data.RefreshToken == null) return false;
            Session.SaveTokensSilently(data.AccessToken, data.RefreshToken);
            return true;
        }
        catch { return false; }
    }

    // ---------------- Endpoints ----------------

    public static async Task<List<ApiChannel>> Channels(string query, CancellationToken ct = default)
    {
        // Two response shapes are accepted: an object with a Channels list, or a bare JSON array.
        // For a bare array, the first parse throws and the second succeeds. Unparseable bodies
        // give an empty list, but HTTP errors from Send still throw.
        var data = await Send("GET", "/api/user/v1/channels?" + query, null, true, ct);
        try { return JsonSerializer.Deserialize<ChannelsResponse>(data, Json)?.Channels ?? new List<ApiChannel>(); }
        catch
        {
            try { return JsonSerializer.Deserialize<List<ApiChannel>>(data, Json) ?? new List<ApiChannel>(); }
            catch { return new List<ApiChannel>(); }
        }
    }

    /// <summary>
    /// Unlike Channels, parse failures and a null body throw here.
    /// </summary>
    public static async Task<ChannelsResponse> ChannelPage(string query, CancellationToken ct = default)
        => await Get<ChannelsResponse>("/api/user/v1/channels?" + query, true, ct);

    public static async Task<ContentMetadata?> Metadata(string title, CancellationToken ct = default)
    {
        // A blank title returns null without making any request.
        if (string.IsNullOrWhiteSpace(title)) return null;
        var meta = await TryGet<ContentMetadata>("/api/user/v1/content/metadata?title=" + Enc(title), ct);
        // A response with Found false counts the same as a failed request.
        return meta != null && meta.Found ? meta : null;
    }

    /// <summary>
    /// Returns null when the check failed, otherwise the server's flag.
    /// </summary>
    public static async Task<bool?> WatchlistContains(string id)
        => (await TryGet<WatchlistCheck>("/api/user/v1/users/watchlist/check?id=" + Enc(id)))?.IsOnWatchlist;

    public static async Task<bool?> ToggleWatchlist(string id, string contentType)
    {
        // Returns whether the item is now on the watchlist, or null on any failure.
        try { return (await Post<WatchlistToggle>("/api/user/v1/users/watchlist", new { id, contentType })).Added; }
        catch { return null; }
    }
}
