/*
 * Integration tests for Api and Session against the TvService stub, run as a separate process. The
 * fixture picks a port, redirects the session file and waits for the stub to accept connections
 * before any test runs. Every test in the class then shares that one process and the signed-in
 * session, so tokens spent or saved in one test carry into the next, and each test must leave a
 * refresh token the stub still accepts.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text.Json;
using DorveVio.Core;
using Xunit;

namespace DorveVio.Tests;

/// <summary>
/// Starts stubs/TvService on a free loopback port, points Api at it and keeps the session file in
/// a temporary folder, signed in with the account's refresh token from the stub's data file.
/// </summary>
public sealed class TvServiceFixture : IDisposable
{
    private readonly Process _stub;
    public readonly string SessionFile;

    public TvServiceFixture()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so the stub can
        // bind that port.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var config = Directory.CreateTempSubdirectory("dorvevio-").FullName;
        // On Linux and other Unix systems .NET takes the application-data folder from
        // XDG_CONFIG_HOME, so Session reads and writes this temporary folder's
        // DorveVio/session.json; this has to happen before Session first loads and caches its
        // tokens.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        Environment.SetEnvironmentVariable("DORVEVIO_API_URL", $"http://127.0.0.1:{port}");
        SessionFile = Path.Combine(config, "DorveVio", "session.json");
        Directory.CreateDirectory(Path.GetDirectoryName(SessionFile)!);
        var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        File.WriteAllText(SessionFile, JsonSerializer.Serialize(new { refreshToken = data.RootElement.GetProperty("refreshToken").GetString() }));

        var start = new ProcessStartInfo("dotnet", $"TvService.dll --urls http://127.0.0.1:{port}")
            { WorkingDirectory = AppContext.BaseDirectory };
        start.Environment["Logging__LogLevel__Default"] = "Warning";
        _stub = Process.Start(start)!;
        // Polls every 100 ms until a connection succeeds; the 101st failure is no longer caught
        // and fails the fixture, after about ten seconds.
        for (var tries = 0; ; tries++)
        {
            try { new TcpClient("127.0.0.1", port).Dispose(); break; }
            catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
        }
    }

    public void Dispose() => _stub.Kill();
}

public class ApiTests(TvServiceFixture stub) : IClassFixture<TvServiceFixture>
{
    // Keeps the account's refresh token and makes the access token one the service never issued.
    private static void MakeStale() => Session.SaveTokensSilently("stale", Session.RefreshToken!);

    [Fact]
    public async Task ChannelsFilterAndPage()
    {
        var news = await Api.Channels("q=NEWS");
        Assert.Equal(new[] { "News 24", "World News" }, news.Select(c => c.Name));

        // With limit 2 the stub skips (2 - 1) * 2 = 2 channels and takes the next two, the ones
        // with ids 3 and 4.
        var page = await Api.ChannelPage("page=2&limit=2");
        Assert.Equal(new[] { "3", "4" }, page.Channels!.Select(c => c.Id));
    }

    [Fact]
    public async Task MetadataForKnownUnknownAndBlankTitles()
    {
        var meta = await Api.Metadata("night shift");
        Assert.Equal(("Night Shift", "An emergency ward, one night, told in real time."), (meta!.Title, meta.Overview));
        Assert.Null(await Api.Metadata("No Such Film"));
        MakeStale();
        // The stale token would draw a 401 and a refresh from any request that reached the user
        // endpoints, so the token staying stale shows that a blank title got no refresh.
        Assert.Null(await Api.Metadata("  "));
        Assert.Equal("stale", Session.AccessToken);
    }

    [Fact]
    public async Task WatchlistToggleAddsThenRemoves()
    {
        Assert.False(await Api.WatchlistContains("movie-7"));
        Assert.True(await Api.ToggleWatchlist("movie-7", "movie"));
        Assert.True(await Api.WatchlistContains("movie-7"));
        Assert.False(await Api.ToggleWatchlist("movie-7", "movie"));
        Assert.False(await Api.WatchlistContains("movie-7"));
    }

    [Fact]
    public async Task StaleTokenIsRefreshedOnceForConcurrentCalls()
    {
        var spent = Session.RefreshToken;
        MakeStale();

        // Both calls start with the stale token; since the stub spends a refresh token on first
        // use, both can succeed only if a single refresh serves them.
        var both = await Task.WhenAll(Api.Channels(""), Api.Channels(""));
        Assert.All(both, channels => Assert.Equal(5, channels.Count));
        Assert.NotEqual("stale", Session.AccessToken);
        Assert.NotEqual(spent, Session.RefreshToken);
        var saved = JsonDocument.Parse(File.ReadAllText(stub.SessionFile)).RootElement;
        Assert.Equal(Session.AccessToken, saved.GetProperty("accessToken").GetString());
        Assert.Equal(Session.RefreshToken, saved.GetProperty("refreshToken").GetString());
    }

    [Fact]
    public async Task SpentRefreshTokenLogsOut()
    {
        var spent = Session.RefreshToken!;
        MakeStale();
        await Api.Channels("");
        var live = Session.RefreshToken!;

        Session.SaveTokensSilently("stale", spent);
        var error = await Assert.ThrowsAsync<ApiException>(() => Api.Channels(""));
        Assert.Equal(ApiErrorKind.Unauthorized, error.Kind);
        Assert.Null(Session.AccessToken);
        Assert.Null(Session.RefreshToken);
        Assert.False(File.Exists(stub.SessionFile));

        // Signs the account back in for the other tests.
        Session.SaveTokensSilently("stale", live);
    }

    [Fact]
    public async Task ServerErrorCarriesStatus()
    {
        var error = await Assert.ThrowsAsync<ApiException>(() => Api.Get<ContentMetadata>("/api/user/v1/content/none"));
        Assert.Equal((ApiErrorKind.Server, 404), (error.Kind, error.Status));
        Assert.Null(await Api.TryGet<ContentMetadata>("/api/user/v1/content/none"));
    }
}
