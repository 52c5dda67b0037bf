/*
 * Plays the computer's turn for the local seat by selecting cards in the shared GameStateManager
 * hand and calling the same add-to-meld, discard and undo callbacks the UI uses. PlayNowAsync
 * returns unless the table is running, it is this seat's turn and AI mode is on. It then runs a
 * fixed order: red threes, clean sets, wilds onto two-card melds, dumping wilds when the hand is
 * nearly all wild, and the discard. DoDiscardAsync can start PlayNowAsync again when the foot has
 * just been picked up. A null callback skips that play but the other steps still run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Extensions;
using Microsoft.Extensions.Logging;

namespace hfLogic.V2;

/// <summary>
/// Computer player that plays a seat's turn. It is handed the same
/// <see cref="GameStateManager"/> the local UI drives and makes its plays
/// through the callbacks wired up for it, as the on-screen player plays by clicking.
/// </summary>
public class AiManager
{
    readonly GameStateManager _state;
    readonly ILogger<AiManager> _logger;
    /// <summary>
    /// Divisor for the pauses between steps; Reset restores it to 2000.
    /// </summary>
    int _aiSpeed = 2000;
    /// <summary>
    /// Records whether the foot was already empty when the turn began, so DoDiscardAsync can tell
    /// that the foot was picked up during this turn.
    /// </summary>
    bool _inFoot = false;

    /// <summary>
    /// Adds the selected cards to the meld at the given index.
    /// </summary>
    public Func<int, Task>? AddToMeldAsync { get; set; }

    /// <summary>
    /// Discards the selected card.
    /// </summary>
    public Func<Task>? DiscardClickedAsync { get; set; }

    /// <summary>
    /// Undoes the last play.
    /// </summary>
    public Action? UndoClicked { get; set; }

    public AiManager(GameStateManager state, ILoggerFactory loggerFactory)
    {
        _state = state;
        _logger = loggerFactory.CreateLogger<AiManager>();
    }

    public async Task PlayNowAsync()
    {
        // Set before the turn check, so it is updated even when the method then returns without
        // playing.
        _inFoot = _state.my_foot_go.Count == 0;

        // Only act when it is this seat's turn in AI mode.
        if (_state.mytable is null
            || _state.mytable.state != Models.GameStateHandAndFoot.Running
            || _state.player_num != _state.mytable.HandNumber % 4
            || !_state.ai_mode)
        {
            return;
        }

        // Red threes go first, and each later step works on whatever the earlier steps left in the
        // hand.
        await PlayRed3sAsync();

        await Task.Delay(500 / _aiSpeed);

        await PlayCleanSetsAsync();

        await Task.Delay(500 / _aiSpeed);

        await PlayWildsAsync();

        await DumpWildsAsync();

        await DoDiscardAsync();
    }

    async Task PlayRed3sAsync()
    {
        // Every red three in the hand is selected together and sent in one call to meld 0.
        var found = false;
        for (var i = 0; i < _state.my_hand_go.Count; i++)
        {
            var rank = _state.my_hand_go[i].card.Rank;
            var suit = _state.my_hand_go[i].card.Suit;
            if (rank == Rank.Three && (suit == Suit.Hearts || suit == Suit.Diamonds))
            {
                _state.my_hand_go[i].selected = true;
                found = true;
            }
        }

        if (AddToMeldAsync is not null)
        {
            await AddToMeldAsync(0);
        }
        _state.total_all_points();
        // A red three's replacement from the shoe may be another red three.
        if (found && AddToMeldAsync is not null)
        {
            // Repeats only while the last pass found a red three and the callback exists, and
            // stops on the first pass that finds none.
            await PlayRed3sAsync();
        }
    }

    async Task PlayCleanSetsAsync()
    {
        // Tries meld indices 0 to 11 in turn, each time offering every card after the leading wild
        // run.
        for (var y = 0; y < 12; y++)
        {
            // The selection and the 0.6 alpha are not cleared in this method.
            for (var x = FindLastWildIndex() + 1; x < _state.my_hand_go.Count; x++)
            {
                _state.my_hand_go[x].selected = true;
                _state.my_hand_go[x].alpha = .6f;
            }
            if (AddToMeldAsync is not null)
            {
                await AddToMeldAsync(y);
            }
        }
        _state.total_all_points();
    }

    async Task PlayWildsAsync()
    {
        // FindLastWildIndex returns the last index of the leading run, so adding 1 gives the count
        // of wild cards at the front, 0 when there are none.
        var wildsInHand = FindLastWildIndex() + 1;
        if (wildsInHand == 0)
        {
            return;
        }
        // Integer division: a hand of 7 with 3 wilds gives 2 and continues, while 9 with 3 gives 3
        // and returns, so wilds are only played when they make up about a third of the hand or
        // more.
        if (_state.my_hand_go.Count / wildsInHand > 2)
        {
            return;
        }

        var toPlay = Math.Min(wildsInHand, 2);
        for (var j = 0; j < toPlay; j++)
        {
            // Scans melds from 11 down to 1 and puts the front card of the hand on the first meld
            // holding exactly two cards, then moves to the next wild.
            for (var i = 11; i > 0; i--)
            {
                if (_state.melds_go[i].Count == 2)
                {
                    _state.my_hand_go[0].selected = true;
                    if (AddToMeldAsync is null) break;
                    await AddToMeldAsync(i);
                    break;
                }
            }
        }
    }

    async Task DumpWildsAsync()
    {
        // Incomplete melds are taken back first, so the wild count and hand size below reflect
        // what is really held.
        _state.IncompleteMeldsReturnToHand();
        var totalWilds = FindLastWildIndex() + 1;
        // Dumping goes ahead only when every card, or every card but one, is wild: 3 cards with 2
        // wilds gives 2 > 2, which is false, so it continues.
        if (_state.my_hand_go.Count - 1 > totalWilds)
        {
            return;
        }

        for (var w = 0; w < totalWilds; w++)
        {
            for (var i = 1; i < 12; i++)
            {
                if (!_state.MeldContainsWilds(_state.melds_go[i]))
                {
                    continue;
                }
                if (w >= _state.my_hand_go.Count)
                {
                    break;
                }
                if (_state.CanAddWildToMeld(_state.melds_go[i], _state.my_hand_go[0].card.Rank))
                {
                    _state.my_hand_go[0].selected = true;
                    if (AddToMeldAsync is not null)
                    {
                        await AddToMeldAsync(i);
                    }
                    // The target count shrinks as wilds leave the hand, so the outer loop ends
                    // once the remaining count reaches w.
                    totalWilds--;
                    await Task.Delay(2000 / _aiSpeed);
                    if (w >= totalWilds)
                    {
                        break;
                    }
                }
            }
        }
    }

    async Task DoDiscardAsync()
    {
        // The foot had cards when the turn began and is now empty, so the foot was picked up this
        // turn and the whole turn is played again before discarding.
        if (!_inFoot && _state.my_foot_go.Count == 0)
        {
            await PlayNowAsync();
            return;
        }

        _state.IncompleteMeldsReturnToHand();

        // With at most one card left and no foot, undo the last play so a card
        // remains to be discarded.
        if (_state.my_foot_go.Count == 0 && _state.my_hand_go.Count <= 1
            && _state.mytable is not null
            && _state.mytable.state == Models.GameStateHandAndFoot.Running
            && _state.undo_items.Count > 0)
        {
            // A second undo is used only if the hand is still empty after the first and more undo
            // items remain.
            UndoClicked?.Invoke();
            if (_state.my_hand_go.Count == 0 && _state.undo_items.Count > 0)
            {
                UndoClicked?.Invoke();
            }
        }

        _logger.Info($"AI Discarding with {_state.my_hand_go.Count} cards in hand");
        await Task.Delay(200 / _aiSpeed);

        // Defaults to index 0, so a hand holding only jokers and twos discards its first card.
        var toDiscard = 0;
        for (var i = 0; i < _state.my_hand_go.Count; i++)
        {
            if (_state.my_hand_go[i].card.Rank != Rank.Joker && _state.my_hand_go[i].card.Rank != Rank.Two)
            {
                toDiscard = i;
                break;
            }
        }

        // With an empty hand, 0 < 0 is false and no discard is made.
        if (toDiscard < _state.my_hand_go.Count)
        {
            _state.my_hand_go[toDiscard].selected = true;
            if (DiscardClickedAsync is not null)
            {
                await DiscardClickedAsync();
            }
        }
    }

    int FindLastWildIndex()
    {
        // Stops at the first card whose Sort_order exceeds 11, so only a leading run counts; it
        // returns -1 when the hand is empty or its first card already exceeds 11.
        var lastWild = -1;
        for (var i = 0; i < _state.my_hand_go.Count; i++)
        {
            if (_state.my_hand_go[i].card.Sort_order > 11)
            {
                break;
            }
            lastWild = i;
        }
        return lastWild;
    }
    /// <summary>
    /// Called when invoked for a new hand.
    /// </summary>
    public void Reset()
    {
        // Restores the turn defaults so a new hand starts with the base speed and no foot flag.
        _aiSpeed = 2000;
        _inFoot = false;
    }
}
