/*
 * Tests for the Core helpers: the retry policy that handles HTTP failures, command-line argument
 * reading, string and conversion extensions, name-based GUIDs and the logger provider.
 * StatusFailure produces a real HttpRequestException by letting HttpResponseMessage reject a
 * status, so PolicyRetry sees the same exception shape that HttpClient status checks throw.
 */
using System.Net;
using System.Net.Http;
using Core;
using Core.Extensions;
using Core.Policy;
using Xunit;

namespace HandAndFoot.Tests;

public class CoreTests
{
    /// <summary>
    /// The code is passed to a fresh response and EnsureSuccessStatusCode throws for it, which
    /// hands back the exception. The final throw is reached only for a success status, which no
    /// test passes.
    /// </summary>
    private static HttpRequestException StatusFailure(HttpStatusCode code)
    {
        using var response = new HttpResponseMessage(code);
        try { response.EnsureSuccessStatusCode(); }
        catch (HttpRequestException ex) { return ex; }
        throw new InvalidOperationException("no failure");
    }

    [Fact]
    public async Task PolicyRetry_NeverResendsConflict_RetriesGatewayErrors()
    {
        // The delegate always agrees to retry and the one zero backoff entry keeps the test from
        // sleeping, so any refusal to resend comes from the policy itself.
        var policy = new PolicyRetry(_ => true) { TransientBackoff = new[] { TimeSpan.Zero } };
        int calls = 0;
        await Assert.ThrowsAsync<HttpRequestException>(() => policy.ExecuteAsync<int>(() =>
        {
            calls++;
            throw StatusFailure(HttpStatusCode.Conflict);
        }, retryTransient: true));
        // A single call shows that 409 Conflict is not resent, even with retryTransient true and a
        // delegate that says yes.
        Assert.Equal(1, calls);

        calls = 0;
        int result = await policy.ExecuteAsync(() =>
        {
            // The first two calls fail with 503 and the third returns 7, so (7, 3) means two
            // transient retries before success.
            if (++calls < 3) throw StatusFailure(HttpStatusCode.ServiceUnavailable);
            return Task.FromResult(7);
        }, retryTransient: true);
        Assert.Equal((7, 3), (result, calls));
    }

    [Fact]
    public async Task PolicyRetry_ConnectFailureRetriedSilently_ThenAsksShouldRetry()
    {
        int asked = 0;
        var policy = new PolicyRetry(_ => { asked++; return false; })
        { MaxTransientRetries = 2, TransientBackoff = new[] { TimeSpan.Zero } };
        int calls = 0;
        await Assert.ThrowsAsync<HttpRequestException>(() => policy.ExecuteAsync<int>(() =>
        {
            calls++;
            throw new HttpRequestException("connect", new WebException("refused", WebExceptionStatus.ConnectFailure));
        }));
        // Three calls come from one first try plus MaxTransientRetries of 2 made without asking.
        // The single question then gets false, so the exception reaches the caller.
        Assert.Equal((3, 1), (calls, asked));
    }

    [Fact]
    public void CommandLineArgs_ReadsValuesFlagsAndDefaults()
    {
        // "-12" is taken as the value of -XPOS even though it starts with a dash. -help is
        // followed by another switch, so it reads as a bare flag.
        var args = new CommandLineArgs(new[] { "-XPOS", "-12", "-help", "-scale", "1.5", "-settings", "/tmp/a.xml" });
        // The stored "-XPOS" is found under "xpos" and "Help", so names match without regard to
        // case.
        Assert.Equal(-12, args.Get("xpos", -1));
        Assert.True(args.Get("Help", false));
        Assert.Equal(1.5f, args.Get("scale", 1.0f));
        Assert.Equal("/tmp/a.xml", args.Get("settings", ""));
        Assert.False(args.Get<bool>("noWarmup"));
        Assert.Equal(7, args.Get("ypos", 7));
    }

    [Fact]
    public void StringSections_AndVersionPart()
    {
        Assert.Equal("3", "1.2.3.4".Section(3, '.'));
        Assert.Equal("", "1.2".Section(3, '.'));
        Assert.Equal(4, "a/b/c/d".SectionCount('/'));
        Assert.Equal("http://x/", "http://x".EnsureEnding('/'));
        Assert.Equal("http://x/", "http://x/".EnsureEnding('/'));
        Assert.Equal(0, "x".ToInt());
    }

    [Fact]
    public void GuidV5_MatchesRfc4122()
    {
        // RFC 4122 appendix example namespace (DNS) and "www.example.com".
        var dns = new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8");
        Assert.Equal(new Guid("2ed6657d-e927-568b-95e1-2665a8aea6a2"), CryptoHash.GuidV5(dns, "www.example.com"));
    }

    [Fact]
    public void GameLogger_PassesCallerMemberAndLine()
    {
        using var provider = new GameLoggerProvider();
        var got = new TaskCompletionSource<LogMessageEventArgs>();
        provider.MessageLogged += (_, e) => got.TrySetResult(e);
        // Warn takes the caller's member name and line, and the event may be raised off this
        // thread. The TaskCompletionSource and 5-second wait bridge that, and TrySetResult ignores
        // any later messages.
        provider.CreateLogger("cat").Warn("hello");
        Assert.True(got.Task.Wait(5000));
        var e = got.Task.Result;
        Assert.Equal(("cat", "hello", nameof(GameLogger_PassesCallerMemberAndLine)), (e.Category, e.Message, e.MemberName));
        Assert.True(e.LineNumber > 0);
    }

    [Fact]
    public void ConvertEx_BothWays()
    {
        // From infers the target type from its default argument and returns that default when
        // parsing fails, as with "nope".
        Assert.Equal(42, "42".From(0));
        Assert.Equal(3, "nope".From(3));
        Assert.True("True".From(false));
        Assert.Equal("1.5", 1.5f.From(string.Empty));
    }
}
