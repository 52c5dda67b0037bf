/*
 * Runs the client's jobs end to end against the running game server through GameServiceProxy:
 * accounts and password reset, tables and seats, dealing, turns, taking the pile, hub relays,
 * leaving and rejoining, voting, stats, configuration buckets and client log shipping. Every test
 * shares the one ServerFixture, so each test registers users with unique addresses and creates its
 * own table. Hub notifications are caught by callbacks that complete TaskCompletionSource objects,
 * and Within bounds each wait.
 */
using System.Text.Json;
using Core.Web;
using Domain;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Models;
using Models.DTO;
using Xunit;

namespace HandAndFoot.Tests;

/// <summary>The jobs the client runs against the game server, through GameServiceProxy.</summary>
[Collection("server")]
public class ServerTests
{
    /// <summary>
    /// The shared fixture, injected by xUnit through the "server" collection.
    /// </summary>
    private readonly ServerFixture _server;

    public ServerTests(ServerFixture server) => _server = server;

    private static async Task<T> Within<T>(Task<T> task)
    {
        // WhenAny returns whichever task finishes first; if the 15 s delay wins, Assert.Same
        // fails.
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(15000)));
        // Awaiting the task itself returns its result or rethrows its exception.
        return await task;
    }

    /// <summary>
    /// Signs in a new "Dealer" and creates a table with a random four-hex-digit suffix in its name;
    /// it returns TableRef.Id, the id the table calls take, not the listing's meta Id.
    /// </summary>
    private async Task<(GameServiceProxy gsp, Guid tableId)> TableAsync(HandAndFootGameOptions options = HandAndFootGameOptions.None)
    {
        var (gsp, _) = await _server.SignedInAsync("Dealer");
        var meta = await gsp.TableCreateAsync(new TableCreateRequest("Table " + Guid.NewGuid().ToString("N").Substring(0, 4), "Dealer", options));
        return (gsp, meta.TableRef.Id);
    }

    [Fact]
    public async Task Version_Ping_AndLogin_RefusesAWrongPassword()
    {
        var gsp = _server.Proxy();
        Assert.Equal("1.0.0.0", await gsp.Version());
        Assert.Equal("pong", await gsp.Ping());
        string email = "ann" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@test.local";
        Assert.False(await gsp.UserCheckNameExists(email));
        Assert.True(await gsp.UserRegisterAsync(email, "Ann", "right1"));
        Assert.True(await gsp.UserCheckNameExists(email));
        // A second registration with the same address returns false rather than throwing.
        Assert.False(await gsp.UserRegisterAsync(email, "Ann again", "x"));
        Assert.False(await gsp.TokenCreateAsync(email, "wrong"));
        // Login with the address in upper case succeeds, and a successful login also connects the
        // hub.
        Assert.True(await gsp.TokenCreateAsync(email.ToUpperInvariant(), "right1"));
        Assert.Equal(Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected, gsp.ConnectionState);
    }

    [Fact]
    public async Task PasswordReset_MailsANewPasswordThatLogsIn()
    {
        var (_, email) = await _server.SignedInAsync("Cy");
        // The reset is asked for on a proxy that has not signed in.
        Assert.True(await _server.Proxy().UserPasswordResetAsync(email));
        // The relay writes each mail as an .eml file in MailDir; Single picks the one addressed to
        // this user, because other tests' mails share the folder.
        string mail = Directory.GetFiles(_server.MailDir, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("<" + email + ">"));
        // The new password is the first bold word in the mail body.
        string password = System.Text.RegularExpressions.Regex.Match(mail, "<b>(\\w+)</b>").Groups[1].Value;
        Assert.True(await _server.Proxy().TokenCreateAsync(email, password));
        // An address with no account gives false.
        Assert.False(await _server.Proxy().UserPasswordResetAsync("nobody@test.local"));
    }

    [Fact]
    public async Task Table_CreateListSitDelete()
    {
        var (gsp, _) = await _server.SignedInAsync("Di");
        var meta = await gsp.TableCreateAsync(new TableCreateRequest("Di's table", "Di", HandAndFootGameOptions.Discard_pile_pickup));
        // The chosen options come back in the table listing.
        Assert.Contains((await gsp.TablesGetAsync()).Metas, m => m.Id == meta.Id && m.Options == HandAndFootGameOptions.Discard_pile_pickup);

        var me = await gsp.UserGetCurrentAsync();
        var table = await gsp.TableSitAsync(meta.TableRef.Id, 1, me.Id, "Di");
        // Seat 1 is Team2.Player1, matching the seat order the model tests check.
        Assert.Equal((me.Id, "Di"), (table.Team2.Player1.PlayerId, table.PlayerForSeat(1).DisplayName));
        // PlayerNames in the listing is indexed by seat.
        Assert.Equal("Di", (await gsp.TablesGetAsync()).Metas.Single(m => m.Id == meta.Id).PlayerNames[1]);

        await gsp.TableDeleteAsync(meta.TableRef.Id);
        Assert.DoesNotContain((await gsp.TablesGetAsync()).Metas, m => m.Id == meta.Id);
        // After deletion, a heartbeat for that table returns false.
        Assert.False(await gsp.HeartbeatAsync(meta.TableRef.Id, me.Id));
    }

    [Fact]
    public async Task Deal_26ToEachSeat_SameCardsOnRetry()
    {
        var (gsp, id) = await TableAsync();
        // The reset fills the deck to 270 cards, and each deal of 26 takes from it: seat 0 leaves
        // 244, and seat 3 leaves 270 - 104 = 166.
        await gsp.CardsResetAsync(id);
        var all = new List<int>();
        for (int seat = 0; seat < 4; seat++)
        {
            var (cards, left) = await gsp.CardsDealAsync(id, seat, 1, 26);
            Assert.Equal((26, 270 - 26 * (seat + 1)), (cards.Count, left));
            all.AddRange(cards);
        }
        // Dealing seat 0 again returns the same first 26 cards without drawing any more, so
        // DeckCount is still 166.
        Assert.Equal(all.Take(26), (await gsp.CardsDealAsync(id, 0, 1, 26)).indecies);
        Assert.Equal(166, (await gsp.TableStateGetAsync(id)).DeckCount);
        // Every dealt index has to be 1 or lie between 8 and 59.
        Assert.All(all, c => Assert.True(c == 1 || (c >= 8 && c <= 59)));
    }

    [Fact]
    public async Task Turn_DrawDiscard_NewTurnReachesTheTable()
    {
        var (a, id) = await TableAsync();
        var (b, _) = await _server.SignedInAsync("Eve");
        await a.NotifyGroupsAdd(id);
        // Both proxies join the table's group, which is what lets b receive NEWTURN.
        await b.NotifyGroupsAdd(id);
        var newTurn = new TaskCompletionSource<int>();
        b.NotifyCallbackAdd<int>(EnumCallbackMessage.NEWTURN, n => { newTurn.TrySetResult(n); return Task.CompletedTask; });

        await a.CardsResetAsync(id);
        var (drawn, left) = await a.CardsTurnDrawAsync(id, 0, 0, 0, 2);
        Assert.Equal((2, 268), (drawn.Count, left));
        // Repeating the same draw returns the same two cards instead of drawing two more.
        Assert.Equal(drawn, (await a.CardsTurnDrawAsync(id, 0, 0, 0, 2)).indecies);

        // Twelve empty meld slots go with the turn.
        var melds = Enumerable.Range(0, 12).Select(_ => new List<int>()).ToArray();
        // Seat 0 discards drawn[0] and keeps drawn[1] in hand.
        var turn = new TurnCompleteRequest(id, 0, 1, drawn[0], new List<int> { drawn[1] }, new List<int>(), 1, melds, 5, 0, 0, 0, 0, 0);
        await a.TurnCompleteAsync(turn);
        // b receives NEWTURN carrying hand number 1.
        Assert.Equal(1, await Within(newTurn.Task));
        await a.TurnCompleteAsync(turn); // 409: already applied, accepted
        var state = await b.TableStateGetAsync(id);
        // The table's state shows hand 1, drawn[0] as the discard and one card left in seat 0's
        // hand.
        Assert.Equal((1, drawn[0], 1), (state.HandNumber, state.Discard, state.Players[0].HandCount));
    }

    [Fact]
    public async Task PileTake_NeedsAPair_ThenMeldsTheTopCard()
    {
        var (gsp, id) = await TableAsync(HandAndFootGameOptions.Discard_pile_pickup);
        var table = await gsp.TableGetAsync(id);
        // The table is edited locally and upserted, so the server holds a known hand for seat 1
        // and a known pile.
        table.HandNumber = 1;
        table.Team2.Player1.hand_cards = new List<int> { 36, 37, 50 };   // two nines and a queen
        table.discard_pile = new List<int> { 20, 21, 38 };              // fives, then a nine on top
        await gsp.TableUpsertAsync(table);

        var take = await gsp.CardsPileTakeAsync(id, 1, 0, 1);
        Assert.Equal(6, take.Slot);
        // The top card and the matching pair are melded into slot 6; the rest of the pile goes to
        // the hand and the pile ends empty.
        Assert.Equal(new[] { 38, 36, 37 }, take.MeldCards);
        Assert.Equal(new[] { 20, 21 }, take.HandCards);
        Assert.Empty(take.DiscardPile);
        // A second take, now that the pile is empty, throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => gsp.CardsPileTakeAsync(id, 1, 0, 1));
    }

    [Fact]
    public async Task NotifyClients_RelaysToTheGroupOnly()
    {
        var (a, id) = await TableAsync();
        var (b, _) = await _server.SignedInAsync("Flo");
        var (c, _) = await _server.SignedInAsync("Gus");
        // Its hub follows BaseUrl as its HTTP calls do, whatever GameBaseUrl says without an AuthBaseUrl.
        var other = new GameServiceProxy(new ConfigurationBuilder().AddConfiguration(_server.Configuration())
            .AddInMemoryCollection(new Dictionary<string, string> { ["GameServiceProxy:GameBaseUrl"] = "http://127.0.0.1:1/game/" }).Build(), NullLogger<GameServiceProxy>.Instance);
        // Ida signs in through the proxy whose GameBaseUrl points at port 1; her CHAT arriving
        // shows that her hub went to BaseUrl.
        string email = "ida" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
        Assert.True(await other.UserRegisterAsync(email, "Ida", "secret1") && await other.TokenCreateAsync(email, "secret1"));
        await other.NotifyGroupsAdd(id);
        var elsewhere = new TaskCompletionSource<string>();
        other.NotifyCallbackAdd<Guid, string>(EnumCallbackMessage.CHAT, (_, text) => { elsewhere.TrySetResult(text); return Task.CompletedTask; });
        await b.NotifyGroupsAdd(id);
        var chat = new TaskCompletionSource<string>();
        var stray = new TaskCompletionSource<string>();
        b.NotifyCallbackAdd<Guid, string>(EnumCallbackMessage.CHAT, (_, text) => { chat.TrySetResult(text); return Task.CompletedTask; });
        c.NotifyCallbackAdd<Guid, string>(EnumCallbackMessage.CHAT, (_, text) => { stray.TrySetResult(text); return Task.CompletedTask; });

        // b and Ida joined the group and c did not, so only c's source must stay unset.
        await a.NotifyClients(EnumCallbackMessage.CHAT, id, id, "hello table");
        Assert.Equal("hello table", await Within(chat.Task));
        Assert.Equal("hello table", await Within(elsewhere.Task));
        // This shows only that nothing reached c before both other messages had arrived.
        Assert.False(stray.Task.IsCompleted);
    }

    [Fact]
    public async Task Leave_TellsTheTable_RejoinBringsTheSeatBack()
    {
        var (a, id) = await TableAsync();
        var (b, _) = await _server.SignedInAsync("Hal");
        await a.TableSitAsync(id, 0, (await a.UserGetCurrentAsync()).Id, "Dealer");
        await a.TableSitAsync(id, 1, (await b.UserGetCurrentAsync()).Id, "Hal");
        await a.NotifyGroupsAdd(id);
        var left = new TaskCompletionSource<string>();
        var back = new TaskCompletionSource<int>();
        a.NotifyCallbackAdd<string>(EnumCallbackMessage.PLAYER_LEFT, name => { left.TrySetResult(name); return Task.CompletedTask; });
        a.NotifyCallbackAdd<int>(EnumCallbackMessage.PLAYER_REJOIN, seat => { back.TrySetResult(seat); return Task.CompletedTask; });

        // Leaving returns how many seated players remain.
        Assert.Equal(1, await b.PlayerLeaveAsync(id, 1));   // one seated player remains
        Assert.Equal("Hal", await Within(left.Task));
        await b.PlayerRejoinAsync(id, 1);
        // Rejoining sends PLAYER_REJOIN with the seat number to the group.
        Assert.Equal(1, await Within(back.Task));
        // Seat 0 leaving again leaves 1, because Hal is seated again.
        Assert.Equal(1, await a.PlayerLeaveAsync(id, 0));   // Hal counts as seated again
    }

    [Fact]
    public async Task Vote_FourthVoteDealsTheNextRound()
    {
        var (gsp, id) = await TableAsync();
        await gsp.NotifyGroupsAdd(id);
        var dealRound = new TaskCompletionSource<bool>();
        var votes = new List<int>();
        // Both callbacks are registered before any vote, so no notification can be missed.
        gsp.NotifyCallbackAdd(EnumCallbackMessage.DEALROUND, () => { dealRound.TrySetResult(true); return Task.CompletedTask; });
        gsp.NotifyCallbackAdd<int>(EnumCallbackMessage.VOTEROUND, seat => { lock (votes) votes.Add(seat); return Task.CompletedTask; });
        // The table is put into the Running state before the votes.
        await gsp.DealSetupAsync(new DealSetupRequest(id, GameStateHandAndFoot.Running, true, 0));

        for (int seat = 0; seat < 3; seat++)
            Assert.False((await gsp.VoteNextRoundAsync(id, seat)).Dealt);
        var last = await gsp.VoteNextRoundAsync(id, 3);
        // The fourth vote deals: four votes, and a mask of 15 with one bit for each of seats 0 to
        // 3.
        Assert.Equal((4, true, 15), (last.VoteCount, last.Dealt, last.VoteMask));
        Assert.True(await Within(dealRound.Task));
        var table = await gsp.TableGetAsync(id);
        // After the deal the table is in round 1, hand 1, with 270 cards in the deck.
        Assert.Equal((1, 1, 270), (table.RoundNumber, table.HandNumber, table.the_deck.Count));
        // VOTEROUND notices can arrive after the vote replies, so this waits up to 10 s for all
        // four; the list is locked because callbacks run on hub threads.
        ServerFixture.WaitFor(() => { lock (votes) return votes.Count == 4; }, 10);
    }

    [Fact]
    public async Task Stats_UpdateAddsDeltas()
    {
        var (gsp, _) = await _server.SignedInAsync("Hal");
        var me = await gsp.UserGetCurrentAsync();
        // A user has no stats record before anything is recorded.
        Assert.Null(await gsp.StatsGetAsync(me.Id));
        await gsp.StatsRecordWinAsync(me.Id, 120);
        await gsp.StatsRecordRoundAsync(me.Id, won: true, viewedFoot: true);
        var stats = await gsp.StatsUpdateAsync(new StatsUpdateRequest(me.Id, Wins: -1, TotalGameScore: -20));
        // Updates add deltas: wins 1 - 1 = 0 and score 120 - 20 = 100, while the round counters
        // stay at 1.
        Assert.Equal((0, 1, 1, 1, 100, 1), (stats.Wins, stats.GamesStarted, stats.RoundsWon, stats.FootViewed, stats.TotalGameScore, stats.RoundsPlayed));
        Assert.Equal(100, (await gsp.StatsGetAsync(me.Id)).TotalGameScore);
    }

    [Fact]
    public async Task Config_AClearedKeySetAgainIsRead_ASectionDeleteKeepsTheOtherBucket()
    {
        var (gsp, _) = await _server.SignedInAsync("Kai");
        // The provider is given the signed-in proxy's JWT and is hydrated before any edits.
        var config = new ConfigProvider(_server.Configuration(), NullLogger<ConfigProvider>.Instance);
        config.JwtSet(gsp.JWT);
        await config.HydrateAsync();
        string name = "Section" + Guid.NewGuid().ToString("N");
        config.ForSection(name).Set("Mode", "a");
        config.OverrideClear(name, "Mode");
        // Set, cleared and set again: after the flush the later value "b" is the one read back.
        config.ForSection(name).Set("Mode", "b");
        // Speed goes into the system bucket, while Mode is in the user bucket.
        config.ForSectionSystem(name).Set("Speed", 3);
        await config.FlushAsync();
        Assert.Equal("b", config.ForSection(name).Get("Mode", ""));

        await config.SectionRemove(name);
        // SectionRemove drops only the user bucket, so Speed is still 3 and Mode falls back to "".
        Assert.Equal((3, ""), (config.ForSection(name).Get("Speed", 0), config.ForSection(name).Get("Mode", "")));
        config.ForSection(name).Set("Mode", "c");
        await config.SystemSectionRemove(name);
        // SystemSectionRemove drops only the system bucket, so Speed falls back to 0 and the new
        // "c" stays.
        Assert.Equal((0, "c"), (config.ForSection(name).Get("Speed", 0), config.ForSection(name).Get("Mode", "")));
    }

    [Fact]
    public async Task ClientLog_BatchIsShippedAndKept()
    {
        var (gsp, _) = await _server.SignedInAsync("Jo");
        string spool = Path.Combine(_server.DataDir, "spool-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(spool);
        var entry = new ClientLogEntry(DateTimeOffset.UtcNow, "Information", "Test", "shipped line " + Guid.NewGuid());
        // More short lines than one batch holds, all in one read of the file: the last one ships too.
        var filler = JsonSerializer.Serialize(new ClientLogEntry(DateTimeOffset.UtcNow, "I", "T", "f")) + "\n";
        // The spool file is named with the current ClientLogSpool.ProcessId; 2000 filler lines
        // come first and the target entry comes last.
        File.WriteAllText(Path.Combine(spool, $"20260101-{ClientLogSpool.ProcessId}.clog"), string.Concat(Enumerable.Repeat(filler, 2000)) + JsonSerializer.Serialize(entry) + "\n");

        // The shipper posts to the game base address and reads the proxy's current JWT on each
        // call.
        var shipper = new ClientLogShipper(gsp.GameBaseAddress.ToString(), () => gsp.JWT, () => false, spool);
        var report = await shipper.ShipNowAsync();
        Assert.Equal(ShipStatus.Sent, report.Status);
        // The server appends the shipped messages to client-logs.txt in its data folder.
        Assert.Contains(entry.Message, File.ReadAllText(Path.Combine(_server.DataDir, "data", "client-logs.txt")));
        // A second ship finds nothing left to send, so the lines already sent are not sent again.
        Assert.Equal(ShipStatus.NothingToSend, (await shipper.ShipNowAsync()).Status);
    }
}
