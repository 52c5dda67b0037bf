namespace hfLogic.V2;

using HandAndFoot.GameCore;
using Core.Extensions;
using Core.Web;
using Domain;
using Microsoft.Extensions.Logging;

using Models;
using Models.DTO;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Server sync logic for the game state.
/// Handles downsync, upsync, deck operations, SignalR notifications.
/// </summary>
public class ServerSyncManager
{
    private readonly GameStateManager _state;
    private readonly GameServiceProxy _gsp;
    private readonly Microsoft.Extensions.Logging.ILogger<ServerSyncManager> _logger;

    public ServerSyncManager(GameStateManager state, GameServiceProxy gsp, ILoggerFactory loggerFactory)
    {
        _state = state;
        _gsp = gsp;
        _logger = loggerFactory.CreateLogger<ServerSyncManager>();
    }
    // -------------------------------------------------------------------------
    // Card Operations
    // -------------------------------------------------------------------------

    /// <summary>Upsync local hand to server.</summary>
    public async Task UpsyncCardsAsync()
    {
        // Reads the shared table and player state at call time, so the upsync sends whatever the
        // local hand holds right now; call it after the deal has settled locally.
        var table = _state.mytable;
        var p = _state.player_num_to_player_table(_state.player_num);
        var request = new Models.DTO.CardsDealtRequest(
            table.Id,
            _state.player_num,
            p.hand_cards,
            p.foot_cards,
            p.hand_count,
            p.foot_count
        );
        // No try/catch here, unlike the turn and round upsyncs, so a failure reaches the caller
        // without being logged.
        await _gsp.CardsDealtAsync(request).ConfigureAwait(false);
    }

    /// <summary>Upsync end-of-turn state (melds, score, etc.).</summary>
    public async Task UpsyncEndTurnAsync()
    {
        var table = _state.mytable;
        int teamNum = _state.TeamNumFor(_state.player_num);

        // Zero is sent when the discard pile is empty; otherwise the value is the sort order of
        // the top card, the last entry in discard_go.
        int last_card_played = 0;
        if (_state.discard_go.Count > 0)
        {
            last_card_played = _state.discard_go[_state.discard_go.Count - 1].card.Sort_order;
        }

        // The book bonuses are sent as points rather than counts: 2 clean and 1 dirty book become
        // 2×500=1000 and 1×300=300.
        var request = new Models.DTO.TurnCompleteRequest(
            table.Id,
            _state.player_num,
            table.HandNumber,
            last_card_played,
            _state.CollectHandCards(),
            _state.CollectFootCards(),
            teamNum,
            _state.CollectMelds(),
            _state.my_hand_value,
            _state.CardValuesSum(_state.my_foot_go),
            _state.natural_books * GameConstants.Score.CleanBookBonus,
            _state.unnatural_books * GameConstants.Score.DirtyBookBonus,
            _state.red_3_value,
            _state.meldCardPoints
        );

        // The last-turn markers are set only after the server accepts the call, so a failed upsync
        // leaves them unchanged; the exception is logged and rethrown.
        try
        {
            var sw = Stopwatch.StartNew();
            await _gsp.TurnCompleteAsync(request).ConfigureAwait(false);
            _logger.Info($"TurnComplete completed: {sw.ElapsedMilliseconds}ms");
            // Together with lastPlayedHandNumber, this records that the most recent server update
            // came from this client for this hand number.
            _state.lastTurnWasMine = true;
            _state.lastPlayedHandNumber = table.HandNumber;
        }
        catch (Exception ex)
        {
            _logger.Error("UpsyncEndTurn failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>Upsync end-of-round state (scores, books, etc.).</summary>
    public async Task UpsyncRoundOverAsync()
    {
        var table = _state.mytable;
        int teamNum = _state.TeamNumFor(_state.player_num);

        // Same payload as the end-of-turn request, minus the last card played, plus both teams'
        // round scores and grand totals.
        var request = new Models.DTO.RoundOverRequest(
            table.Id,
            _state.player_num,
            table.HandNumber,
            _state.CollectHandCards(),
            _state.CollectFootCards(),
            teamNum,
            _state.CollectMelds(),
            _state.my_hand_value,
            _state.CardValuesSum(_state.my_foot_go),
            _state.natural_books * GameConstants.Score.CleanBookBonus,
            _state.unnatural_books * GameConstants.Score.DirtyBookBonus,
            _state.red_3_value,
            _state.meldCardPoints,
            Team1RoundScores: table.Team1.round_score,
            Team1GrandTotal: table.Team1.Grand_total,
            Team2RoundScores: table.Team2.round_score,
            Team2GrandTotal: table.Team2.Grand_total
        );

        // Guards the per-round score index so a round number outside 0..RoundsPerGame-1 logs "n/a"
        // instead of throwing out of range.
        string roundVal = _state.round_num >= 0 && _state.round_num < GameRules.RoundsPerGame
            ? $"T1={table.Team1.round_score[_state.round_num]} T2={table.Team2.round_score[_state.round_num]}"
            : "n/a";
        _logger.Info($"RoundOver upsync R{_state.round_num} P{_state.player_num}: " +
                     $"books us {_state.natural_books}c/{_state.unnatural_books}d, " +
                     $"them {_state.them_natural_books}c/{_state.them_unnatural_books}d | " +
                     $"T1 count={table.Team1.count} clean={table.Team1.clean_books_value} " +
                     $"dirty={table.Team1.dirty_books_value} red3={table.Team1.red_3_value} | " +
                     $"T2 count={table.Team2.count} clean={table.Team2.clean_books_value} " +
                     $"dirty={table.Team2.dirty_books_value} red3={table.Team2.red_3_value} | " +
                     $"round {roundVal} | grand T1={table.Team1.Grand_total} T2={table.Team2.Grand_total}");

        try
        {
            await _gsp.RoundOverAsync(request).ConfigureAwait(false);
            // Set only on success, as in UpsyncEndTurnAsync; the markers then refer to the hand
            // that ended the round.
            _state.lastTurnWasMine = true;
            _state.lastPlayedHandNumber = table.HandNumber;
        }
        catch (Exception ex)
        {
            _logger.Error("UpsyncRoundOver failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>Upsync deal setup (new hand or new game).</summary>
    public async Task UpsyncDealSetupAsync(bool isNewGame, int newHandNumber)
    {
        // GameStarted is always true from this method, whether or not isNewGame is set.
        var request = new Models.DTO.DealSetupRequest(
            _state.mytable.Id,
            GameStateHandAndFoot.Running,
            isNewGame,
            newHandNumber,
            GameStarted: true
        );
        await _gsp.DealSetupAsync(request).ConfigureAwait(false);
    }

    /// <summary>Downsync lightweight state for polling.</summary>
    public Task<TableStateResponse> DownsyncStateAsync()
    {
        // Returns the server task directly without awaiting, so exceptions surface at the caller's
        // await and are not logged here.
        return _gsp.TableStateGetAsync(_state.mytable.Id);
    }

    /// <summary>Downsync full table state.</summary>
    public async Task DownsyncFullAsync()
    {
        try
        {
            // Replaces the whole mytable reference, so any earlier local reference to the table no
            // longer sees later updates.
            _state.mytable = await _gsp.TableGetAsync(_state.mytable.Id)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.Error("DownsyncFull failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>Server-authoritative turn draw: the server takes N cards off its top of deck and adds them to this
    /// player's hand. Returns (drawnCards, headIndex).</summary>
    public async Task<(List<int> drawnCards, int headIndex)> CardsTurnDrawAsync(int need)
    {
        // Keeps the table captured before the await; if mytable is replaced meanwhile, the trim
        // below applies to the old table's deck.
        var table = _state.mytable;
        var (drawnCards, headIndex) = await _gsp.CardsTurnDrawAsync(
            table.Id, _state.player_num, table.RoundNumber, table.HandNumber, need).ConfigureAwait(false);

        // Mirror the server deck locally. headIndex = index of first drawn card = remaining deck size.
        if (table.the_deck.Count > headIndex)
            table.the_deck.RemoveRange(headIndex, table.the_deck.Count - headIndex);

        return (drawnCards, headIndex);
    }

    /// <summary>Take the accumulated discard pile into hand (extras-against-player rule). Server returns the pile
    /// and appends it to this player's hand. Empty Cards when the pile is already empty.</summary>
    public async Task<Models.DTO.PileTakeResult> CardsPileTakeAsync()
    {
        var table = _state.mytable;
        return await _gsp.CardsPileTakeAsync(table.Id, _state.player_num,
            table.RoundNumber, table.HandNumber).ConfigureAwait(false);
    }

    /// <summary>Get cards from deck (downsync).</summary>
    public async Task<(List<int> cards, int index)> GetCardsAsync(int need)
    {
        var table = _state.mytable;
        var (cards, index) = await _gsp.CardsGetAsync(table.Id, need).ConfigureAwait(false);
        // The local trim uses need rather than the returned index: with 5 cards left and need 7,
        // the whole local deck is cleared.
        if (table.the_deck.Count >= need)
            table.the_deck.RemoveRange(table.the_deck.Count - need, need);
        else
            table.the_deck.Clear();
        return (cards, index);
    }

    /// <summary>Deal cards (either hand or foot).</summary>
    public async Task<(List<int> cards, int index)> DealCardsAsync(int need)
    {
        var table = _state.mytable;
        var (cards, index) = await _gsp.CardsDealAsync(table.Id, _state.player_num, table.RoundNumber, need).ConfigureAwait(false);
        // As in the turn draw, the server index is taken as the new deck length, and everything
        // from it onward is dropped locally.
        int idx = index;
        if (table.the_deck.Count > idx)
            table.the_deck.RemoveRange(idx, table.the_deck.Count - idx);
        return (cards, index);
    }

    /// <summary>Reset deck on server.</summary>
    public async Task CardsResetAsync()
    {
        // Only the server deck is reset here; the local the_deck is left as it is.
        await _gsp.CardsResetAsync(_state.mytable.Id).ConfigureAwait(false);
    }

    // -------------------------------------------------------------------------
    // Callbacks and Notifications
    // -------------------------------------------------------------------------

    /// <summary>Send notification to other clients via SignalR.</summary>
    public async Task NotifyClientsAsync(EnumCallbackMessage message, params object[] args)
    {
        // The table id is always placed between the message and the caller's args.
        await _gsp.NotifyClients(message, _state.mytable.Id, args).ConfigureAwait(false);
    }

    /// <summary>Send sound to another player.</summary>
    public async Task SendSoundAsync(snd sound, int targetPlayerNum)
    {
        // The sound is sent as its integer value. Several snd names share a value, for example
        // draw and discard are both 2.
        await _gsp.NotifyClients(EnumCallbackMessage.SENDINT, _state.mytable.Id,
            (int)sound, targetPlayerNum).ConfigureAwait(false);
    }

    /// <summary>Cast this player's vote to advance to next round (from round-over screen).</summary>
    public async Task VoteForNextRoundAsync()
    {
        await _gsp.VoteNextRoundAsync(_state.mytable.Id, _state.player_num).ConfigureAwait(false);
    }

    /// <summary>Re-subscribe this player's SignalR connection after a silent reconnect.</summary>
    public async Task PlayerRejoinAsync()
    {
        await _gsp.PlayerRejoinAsync(_state.mytable.Id, _state.player_num).ConfigureAwait(false);
    }
}
