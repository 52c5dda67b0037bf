/*
 * Tests for library calls: the file-backed EltavanStore and its login index, contract type tags
 * and JSON, the layered ConfigStore, signing-key checks, the mail sender, WebAOP wrappers, the
 * HTTP downloader, settings files, stats deltas, the log buffer, sequential loop helpers, and
 * small string, path and scope helpers. xUnit builds a new instance for each test, so each test
 * gets its own temporary folder in _dir, and Dispose removes it.
 */
using System.Net;
using System.Net.Http;
using Core;
using Core.Extensions;
using Core.Web;
using Core.Web.AOP;
using DbEltavan;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models;
using Models.Contracts;
using Models.DTO;
using Xunit;

namespace HandAndFoot.Tests;

/// <summary>Library calls offered to callers outside this repo (server, tools).</summary>
public sealed class LibraryTests : IDisposable
{
    /// <summary>
    /// A GUID in "N" form makes the folder unique per instance, so tests running side by side never
    /// share store files.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "hf-lib-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Errors are swallowed so cleanup cannot fail a test, including when a test never created
        // the folder.
        try { Directory.Delete(_dir, true); } catch { }
    }

    /// <summary>
    /// This contract carries a Discriminator tag. Untagged has none, yet it still matches its own
    /// type.
    /// </summary>
    [Discriminator("Tagged")]
    public sealed class TaggedContract : ContractBase, IDiscriminated<TaggedContract> { }

    public sealed class Untagged : ContractBase, IDiscriminated<Untagged> { }

    [Fact]
    public async Task Eltavan_UpsertGetRoundTrip()
    {
        // The store is rooted at the test folder with no default tenant, so each call names its
        // tenant.
        var store = new EltavanStore(_dir);
        var user = new UserContract(Guid.NewGuid()) { DisplayName = "Ann", Email = "ann@x", TenantId = "t1" };
        await store.UpsertAsync(user);

        var back = await store.GetAsync<UserContract>(user.Id, "t1");
        Assert.Equal(("Ann", "ann@x", "User"), (back.DisplayName, back.Email, back.Type));
        // The non-generic GetAsync returns the concrete UserContract from the stored record.
        Assert.IsType<UserContract>(await store.GetAsync(user.Id, "t1"));
        // The same id under tenant t2 is not found, so records are kept per tenant.
        Assert.Null(await store.GetAsync<UserContract>(user.Id, "t2"));
        // A tenant of dots stays inside the store's folder.
        await store.UpsertAsync(new UserContract(user.Id) { TenantId = ".." });
        // Saving the same id under tenant ".." gives a second id.json file that is still found
        // under _dir, so the tenant does not lead the write out of the store folder.
        Assert.Equal(2, Directory.GetFiles(_dir, user.Id.ToString("N") + ".json", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public async Task Eltavan_LoginIndex_RegisterRenameAndDelete()
    {
        var store = new EltavanStore(_dir, "t1");
        var user = await store.RegisterOrGetUserAsync("t1", "Ann@X.org", "Ann");
        // Surrounding spaces and letter case in the login do not matter: the same user comes back,
        // and the new display name is not applied.
        Assert.Equal(user.Id, (await store.RegisterOrGetUserAsync("t1", " ann@x.org ", "Other")).Id);
        // The same login in another tenant creates a different user.
        Assert.NotEqual(user.Id, (await store.RegisterOrGetUserAsync("t2", "ann@x.org", "Ann")).Id);
        // Claiming an existing login for a different id throws, while claiming it again for its
        // owner returns true.
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.TryCreateLoginAsync("t1", "ANN@x.org", Guid.NewGuid()));
        Assert.True(await store.TryCreateLoginAsync("t1", "ann@x.org", user.Id));
        Assert.Equal(user.Id, await store.ResolveUserIdByLoginAsync("ann@x.org"));

        // Renaming the login frees the old one, which then resolves to nothing.
        await store.ChangeUserLoginAsync("ann@x.org", "anna@x.org");
        Assert.Null(await store.ResolveUserIdByLoginAsync("ann@x.org"));
        Assert.Equal("anna@x.org", (await store.GetUserForLoginAsync("t1", "anna@x.org")).NormalizedLogin);
        Assert.Equal("Ann", (await new Reference<UserContract>(user).GetValue(store)).DisplayName);
        Assert.NotNull(store.LastWriteUtcFor(user.Id));
        // The freed login registers a new user; the renamed one keeps its record.
        var again = await store.RegisterOrGetUserAsync("t1", "ann@x.org", "Another Ann");
        Assert.NotEqual(user.Id, again.Id);
        Assert.Equal("anna@x.org", (await store.GetAsync<UserContract>(user.Id)).NormalizedLogin);
        // "T1" finds the two t1 records, so tenant lookup here ignores case.
        Assert.Equal(2, store.GetAllRecordsIdsFor("T1").Count);

        await store.DeleteUserAsync("t1", again.Id);
        await store.DeleteUserAsync("t1", user.Id);
        Assert.Null(await store.ResolveUserIdByLoginAsync("anna@x.org"));
        // Deleting both users removes their login entries and leaves the tenant with no records.
        Assert.Empty(store.GetAllRecordsIdsFor("t1"));
    }

    [Fact]
    public void Contracts_TypeTagsAndCopies()
    {
        Assert.Equal("User", new UserContract().Type);
        // Registering LoginIndexContract returns its tag, which has no "Contract" suffix, just as
        // UserContract's tag is "User".
        Assert.Equal("LoginIndex", ContractBase.RegisterTypeForDatabase<LoginIndexContract>());
        Assert.True(new TaggedContract().DiscriminatorEquals<TaggedContract>());
        Assert.False(new UserContract().DiscriminatorEquals<TaggedContract>());
        Assert.True(new Untagged().DiscriminatorEquals<Untagged>());
        // The copy constructor carries over fields such as DisplayName and IsAdmin, and the copy
        // keeps the "User" tag.
        var copy = new UserContract(new UserContract(Guid.NewGuid()) { DisplayName = "Bo", IsAdmin = true });
        Assert.Equal(("Bo", true, "User"), (copy.DisplayName, copy.IsAdmin, copy.Type));
        // A loaded assembly with a type that cannot load does not stop the scan for tags.
        var unfinished = AppDomain.CurrentDomain.DefineDynamicAssembly(new System.Reflection.AssemblyName("Unfinished"), System.Reflection.Emit.AssemblyBuilderAccess.Run);
        // The dynamic assembly holds a type that is defined but never created. Serializing
        // afterwards still emits the tag, so the scan skips that assembly.
        unfinished.DefineDynamicModule("Unfinished").DefineType("Unfinished.Half");
        Assert.Contains("\"type\":\"Tagged\"", System.Text.Json.JsonSerializer.Serialize<ContractBase>(new TaggedContract(), ContractResolver.CreateOptions()));
    }

    [Fact]
    public async Task ConfigStore_UserLayerWinsAndEmptyListDeletes()
    {
        // Values with no tenant of their own are stored under the "default" tenant.
        var config = new ConfigStore(new EltavanStore(_dir, "default"));
        // The system layer gets Speed and Mode, and the user layer overrides only Mode.
        await config.SystemSectionUpsert("Game", new List<ConfigVariable> { new() { Key = "Speed", Value = " 3 " }, new() { Key = "Mode", Value = "a" } });
        await config.UserSectionUpsert("u1", "Game", new List<ConfigVariable> { new() { Key = "Mode", Value = "b" } });

        var merged = (await config.MergedSectionGet("Game", "u1")).ToDictionary(v => v.Key);
        // Speed keeps the system value and is not marked as an override, while Mode takes the
        // user's "b" and is marked.
        Assert.Equal(("3", false, "b", true), (merged["Speed"].Value.Trim(), merged["Speed"].IsOverride, merged["Mode"].Value, merged["Mode"].IsOverride));
        // " 3 " is read as 3 despite its spaces, and a missing key returns the given default.
        Assert.Equal(3, await config.SystemValueGet("Game", "Speed", 0));
        Assert.Equal(9, await config.SystemValueGet("Game", "Missing", 9));
        Assert.Single((await config.RawAllGet("u1")).User["Game"]);

        // Upserting an empty list removes the user section, so the merge falls back to the system
        // "a".
        await config.UserSectionUpsert("u1", "Game", new List<ConfigVariable>());
        Assert.Equal("a", (await config.MergedSectionGet("Game", "u1")).Single(v => v.Key == "Mode").Value);
        // Deleting the system section leaves nothing to merge for the user.
        Assert.True(await config.SectionDelete(ConfigConstants.SystemTenant, "Game"));
        Assert.Empty(await config.MergedSectionGet("Game", "u1"));
    }

    [Fact]
    public void SigningKey_RefusesShortBlankAndPlaceholder()
    {
        // A 32-character key is accepted. Its refresh secret differs from the secret but is the
        // same for every key built from the same string.
        var key = new CTokenSigningKey(new string('k', 32));
        Assert.NotEqual(key.Secret, key.RefreshSecret);
        Assert.Equal(key.RefreshSecret, new CTokenSigningKey(new string('k', 32)).RefreshSecret);
        // 31 characters, whitespace only and the legacy default are all refused.
        Assert.Throws<InvalidOperationException>(() => new CTokenSigningKey(new string('k', 31)));
        Assert.Throws<InvalidOperationException>(() => new CTokenSigningKey("   "));
        Assert.Throws<InvalidOperationException>(() => new CTokenSigningKey(CTokenSigningKey.LegacyDefault));
        // The value is 21 characters but 36 UTF-8 bytes, and it is accepted where 31 ASCII
        // characters are refused.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { [CTokenSigningKey.ConfigurationKey] = "äöü-äöü-äöü-äöü-äöü-x" }).Build();
        Assert.Equal("äöü-äöü-äöü-äöü-äöü-x", CTokenSigningKey.ConfigurationRead(config).Secret);
        // The default token lifetime is 2880 minutes, which is 48 hours.
        Assert.Equal(2880, new CTokenConfigJWT().ExpireMinutes);
    }

    [Fact]
    public void Brevo_UnreachableRelayAnswersFalse()
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Email:from"] = "a@test.local", ["Email:smtpAddress"] = "127.0.0.1", ["Email:smtpPort"] = "1",
        }).Build();
        // Port 1 on the loopback address has no relay, and Send reports this by returning false
        // rather than throwing.
        Assert.False(new Brevo(config).Send("b@test.local", "subject", "<p>body</p>"));
    }

    [Fact]
    public async Task WebAOP_SyncAndAsyncRethrow()
    {
        // Results pass through unchanged. A synchronous throw, a delegate that throws before
        // returning a task, and a faulted task all reach the caller as the original exception
        // type.
        Assert.Equal(4, WebAOP.Run(() => 4));
        Assert.Throws<InvalidOperationException>(() => WebAOP.Run(new Action(() => throw new InvalidOperationException())));
        Assert.Equal(5, await WebAOP.Run<int?>(() => Task.FromResult<int?>(5)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => WebAOP.Run(new Func<Task<string>>(() => throw new InvalidOperationException())));
        await Assert.ThrowsAsync<InvalidOperationException>(() => WebAOP.Run(() => Task.FromException(new InvalidOperationException())));
    }

    [Fact]
    public async Task HttpDownloader_ReportsProgressAndReplacesTheFile()
    {
        // The listener serves exactly one request with 300,000 seeded random bytes and a declared
        // length, so percent can be computed.
        int port = new Random().Next(20000, 40000);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var body = new byte[300_000];
        new Random(1).NextBytes(body);
        var serve = Task.Run(async () =>
        {
            var ctx = await listener.GetContextAsync();
            ctx.Response.ContentLength64 = body.Length;
            await ctx.Response.OutputStream.WriteAsync(body, 0, body.Length);
            ctx.Response.Close();
        });
        string target = Path.Combine(_dir, "sub", "file.msi");
        var reports = new List<DownloadProgress>();
        using (var http = new HttpClient())
            await HttpDownloader.DownloadFileAsync(http, new Uri($"http://127.0.0.1:{port}/file"), target,
                new SyncProgress(reports.Add), bufferSize: 4096, progressInterval: TimeSpan.Zero);
        await serve;
        listener.Stop();
        Assert.Equal(body, File.ReadAllBytes(target));
        // The ".download" working file is gone after completion, so the download is written there
        // first and then moved into place.
        Assert.False(File.Exists(target + ".download"));
        // The last report shows every byte received at 100 percent.
        Assert.Equal((300_000L, 100.0), (reports.Last().BytesReceived, reports.Last().Percent));
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts each report to the captured context, this calls the
    /// action at once, so every report is in the list when the download returns. The lock keeps
    /// concurrent reports from corrupting the list.
    /// </summary>
    private sealed class SyncProgress : IProgress<DownloadProgress>
    {
        private readonly Action<DownloadProgress> _report;
        public SyncProgress(Action<DownloadProgress> report) => _report = report;
        public void Report(DownloadProgress value) { lock (this) _report(value); }
    }

    [Fact]
    public void Settings_SaveThenLoad()
    {
        string file = Path.Combine(_dir, "s", "settings.cfg");
        // Loading a missing file creates it along with its folder. A second Load reads back the
        // saved email.
        var created = Settings.Load(file);
        Assert.True(File.Exists(file));
        created.email = "me@test.local";
        created.Save();
        Assert.Equal("me@test.local", Settings.Load(file).email);
    }

    [Fact]
    public void StatsDeltas_AddOnlyStatFields()
    {
        var stats = GameStatsHandAndFoot.CreateForUser(Guid.NewGuid());
        StatsDeltaApplier.ApplyDeltas(stats, new StatsUpdateRequest(stats.UserId, Wins: 2, TotalGameScore: 300));
        StatsDeltaApplier.ApplyDeltas(stats, new StatsUpdateRequest(stats.UserId, Wins: -1, RoundsPlayed: 4));
        // Wins gets +2 and then -1, giving 1. Score and rounds only add, and Losses stays 0
        // because no request set it.
        Assert.Equal((1, 300, 4, 0), (stats.Wins, stats.TotalGameScore, stats.RoundsPlayed, stats.Losses));
        // The record id is the user id, and the tenant is the fixed stats tenant.
        Assert.Equal((stats.UserId, GameStatsHandAndFoot.StatsTenant), (stats.Id, stats.TenantId));
        Assert.Throws<ArgumentNullException>(() => StatsDeltaApplier.ApplyDeltas<GameStatsHandAndFoot, StatsUpdateRequest>(stats, null));
    }

    [Fact]
    public void LogBuffer_CollectsProviderMessagesInBatches()
    {
        using var provider = new GameLoggerProvider();
        var buffer = new LogBuffer();
        var notified = new ManualResetEventSlim();
        buffer.MessagesLogged += (_, _) => notified.Set();
        // Provider messages reach the buffer asynchronously, while AddDirect adds at once. The
        // test waits for the event and then polls for both entries, and it sorts them because
        // arrival order is not fixed.
        buffer.Connect(provider);
        provider.CreateLogger("Cat").Info("one");
        buffer.AddDirect("two");
        Assert.True(notified.Wait(5000));
        ServerFixture.WaitFor(() => buffer.GetSnapshot().Entries.Count == 2, 5);
        Assert.Equal(new[] { "one", "two" }, buffer.GetSnapshot().Entries.Select(e => e.Message).OrderBy(m => m));
        // The entries can be read while more are logged.
        foreach (var entry in buffer.GetEntries()) buffer.AddDirect("three");
        buffer.Clear();
        Assert.Empty(buffer.GetEntries());
        buffer.Disconnect();
    }

    [Fact]
    public void NonParallel_LoopStateStopsAfterTheItem()
    {
        var seen = new List<int>();
        // Stop ends the loop after the current item, so 3 and 4 are never seen.
        NonParallel.ForEach(new[] { 1, 2, 3, 4 }, (i, state) => { seen.Add(i); if (i == 2) state.Stop(); });
        Assert.Equal(new[] { 1, 2 }, seen);
        seen.Clear();
        // The upper bound is exclusive: 3 to 6 visits 3, 4 and 5.
        NonParallel.For(3, 6, i => seen.Add(i));
        Assert.Equal(new[] { 3, 4, 5 }, seen);
        // Async bodies run one after another and are done when the loop returns.
        seen.Clear();
        NonParallel.For(0, 2, async i => { await Task.Delay(20); seen.Add(i); });
        NonParallel.ForEach(new[] { 2, 3 }, async i => { await Task.Delay(20); seen.Add(i); });
        Assert.Equal(new[] { 0, 1, 2, 3 }, seen);
    }

    [Fact]
    public void SmallHelpers_ParseCheckAndShuffle()
    {
        // Names and numeric strings both parse, and an unknown name throws FormatException.
        Assert.True(EnumParserFast<HandAndFootGameOptions>.TryParse("Enhanced", out var option) && option == HandAndFootGameOptions.Enhanced);
        Assert.True(EnumParserFast<HandAndFootGameOptions>.TryParse("3", out option) && option == (HandAndFootGameOptions)3);
        Assert.Throws<FormatException>(() => EnumParserFast<HandAndFootGameOptions>.ParseBoxed("nope"));

        Assert.True("1.2.3".IsVersion4OrLower());
        Assert.True("-.5".IsTelephoneNumber());
        // A lone dot fails even though "-.5" passes.
        Assert.False(".".IsTelephoneNumber());
        Assert.True("12a".NotContainsNumeric());
        // Digits and the dash are stripped, and letter case is kept.
        Assert.Equal("abC", "a1b-C".RemoveOtherThanAlphabet());

        var bag = new ShuffleBag(3);
        var draws = Enumerable.Range(0, 9).Select(_ => bag.Next()).ToList();
        // Each block of three draws is a full permutation of 0 to 2, so the bag refills only after
        // every value is used.
        for (int round = 0; round < 3; round++)
            Assert.Equal(new[] { 0, 1, 2 }, draws.Skip(round * 3).Take(3).OrderBy(i => i));

        var order = new List<string>();
        // The start action runs when the scope is created and the end action when it is disposed.
        using (Using.Create(() => order.Add("start"), () => order.Add("end"))) order.Add("body");
        Assert.Equal(new[] { "start", "body", "end" }, order);
        Exception caught = null;
        ((Action<int>)(_ => throw new InvalidOperationException())).WrapError(ex => caught = ex)(1);
        Assert.IsType<InvalidOperationException>(caught);
    }

    [Fact]
    public async Task PathsFilesAndScopes()
    {
        string sep = Path.DirectorySeparatorChar.ToString();
        Assert.Equal("d" + sep + "foo.png", Core.IO.PathEx.ChangeExtension("d" + sep + "foo.jpg", "png"));
        Assert.Equal("d" + sep + "foo_THUMB.jpg", Core.IO.PathEx.AppendFileName("d" + sep + "foo.jpg", "_THUMB"));
        Assert.Equal("a" + sep + "b", Core.IO.PathEx.ParentFolder("a" + sep + "b" + sep + "c" + sep));
        // Outer spaces, the dot and the asterisk are removed.
        Assert.Equal("atxt", Core.IO.PathEx.FileNameFix(" a.txt* "));

        string file = Path.Combine(_dir, "x", "f.txt");
        // Only the parent folder is created, which lets the following WriteAllText succeed.
        Core.IO.PathEx.ValidateAndCreate(file);
        File.WriteAllText(file, "hello");
        Assert.Equal((5L, "hello"), (Core.IO.FileEx.Size(file), Core.IO.FileEx.ReadTextFile(file)));
        // A missing file reads as null rather than throwing.
        Assert.Null(Core.IO.FileEx.ReadTextFile(file + ".missing"));
        string fresh = Path.Combine(_dir, "new");
        // Verify creates the folder and returns the path, and repeating it on an existing folder
        // is fine. Pointing it at an existing file throws IOException.
        Assert.Equal(fresh, Core.IO.NewPathEx.Verify(fresh));
        Assert.Equal(fresh, Core.IO.NewPathEx.Verify(fresh));
        Assert.Throws<IOException>(() => Core.IO.NewPathEx.Verify(file));

        // The reader's AssemblyVersion matches the version from reflection.
        Assert.Equal(typeof(Factory).Assembly.GetName().Version, AssemblyInfoReader.For(typeof(Factory).Assembly).AssemblyVersion);

        int ends = 0;
        var scope = await UsingAsync.Create(() => { ends++; return default; });
        await scope.DisposeAsync();
        // A second dispose does not run the end action again, so it counts 1.
        await scope.DisposeAsync();
        Assert.Equal(1, ends);
    }
}
