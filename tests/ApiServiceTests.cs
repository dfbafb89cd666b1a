/*
 * Tests ApiService and UpdateService against a local HttpListener that Serve starts on a free
 * loopback port and exposes through SMARTDNS_API_URL. Each test calls Serve before the service
 * call, and Dispose closes the listener. Answers come either from files under stubs/, chosen by
 * request path, or from a fixed string.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SmartDNS.Services;
using Xunit;

namespace SmartDNS.Tests;

public class ApiServiceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own listener.
    /// </summary>
    private readonly HttpListener _listener = new();

    public void Dispose() => _listener.Close();

    // Answers each request on 127.0.0.1 with answer(path), and points ApiService at it.
    private void Serve(Func<string, string> answer)
    {
        // Port 0 makes the system pick a free port, which is read and released so that
        // HttpListener can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var ctx  = await _listener.GetContextAsync();
                // AbsolutePath keeps its leading slash, so StubFile can append it straight to the
                // stubs folder.
                var body = Encoding.UTF8.GetBytes(answer(ctx.Request.Url!.AbsolutePath));
                await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        });
        Environment.SetEnvironmentVariable("SMARTDNS_API_URL", $"http://127.0.0.1:{port}");
    }

    // The stand-in's own files are served, as python3 -m http.server serves them from stubs/.
    private static string StubFile(string path) => File.ReadAllText(Repo.Dir("stubs") + path);

    [Fact]
    public async Task GetServers_ReadsEveryServerAndItsStatus()
    {
        Serve(StubFile);
        var servers = await ApiService.GetServersAsync();

        // The servers must come back in the stub's order, since Ids and statuses are compared
        // position by position.
        Assert.Equal(new[] { "fra-1", "ams-1", "par-1" }, servers.Select(s => s.Id));
        Assert.Equal(new[] { true, true, false }, servers.Select(s => s.IsOnline));
        var first = servers[0];
        Assert.Equal(("Frankfurt 1", "Frankfurt, DE", "203.0.113.10", "2001:db8::10", 18),
                     (first.Name, first.Location, first.IPv4, first.IPv6, first.Latency));
    }

    [Fact]
    public async Task GetServers_GivesAnEmptyListForAGarbledAnswer()
    {
        // A body that is not JSON must give an empty list rather than an exception.
        Serve(_ => "<html>not json");
        Assert.Empty(await ApiService.GetServersAsync());
    }

    [Fact]
    public async Task CheckUpdate_ReadsTheVersionThatTheBannerCompares()
    {
        Serve(StubFile);
        var update = await UpdateService.CheckAsync();

        Assert.NotNull(update);
        Assert.Equal("0.2.0", update.Version);
        Assert.Equal("https://dns.jordansample.example/download", update.Url);
        Assert.Equal("Stand-in release notes.", update.Notes);
        // The served version must count as newer than the build number.
        Assert.True(UpdateService.IsNewer(update.Version, App.BUILD_NUMBER));
    }
}
