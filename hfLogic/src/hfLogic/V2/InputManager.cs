using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Extensions;
using Core.Web;
using Domain;
using HandAndFoot.GameCore;
using Microsoft.Extensions.Logging;
using Models;
using Models.DTO;
namespace hfLogic.V2
{
    public class InputManager
    {
        // Non-UI game state (card lists, scores, round state, events).
        // Gameplay methods read/write hand, foot, melds, discard, scores and round state here.
        private readonly GameStateManager _state;
        // UI manager (_render). Owns every game object, sprite and screen position.
        private readonly RenderingManager _render;
        // Server-sync manager (_server). Owns all hub/callback transport (UpsyncCards,
        // UpsyncTurn, UpsyncDeal, NotifyClientsAsync, ...). Game code keeps game logic and
        // decides WHEN to sync; _server decides HOW to sync.
        private readonly ServerSyncManager _server;
        // Logger for this manager.
        private readonly ILogger<InputManager> _logger;
        // Guards the turn-start draw against running twice at once.
        private bool turnDrawBusy = false;
        // True while the discard-pile choice is up at turn start. Anything that would
        // draw by any other route closes this choice first, so no path to the shoe
        // bypasses TurnRules.PileTakeAllowed.
        private bool pileChoiceOpen = false;
        public event EventHandler? math_changed;
        public event EventHandler? ScoreChanged;
        public event EventHandler<ExceptionEventArgs>? Error;
        public event EventHandler? toggle_settings;
        public GO? redeal_GO { get; set; }
        public event EventHandler<MsgEventArgs>? Message;
        public bool pecking { get; set; }
        public bool pecking2 { get; set; }
        /// <summary>
        /// Score tallies for the round that just ended, so the round end panel reads the
        /// finished scores.
        /// </summary>
        private void FinalizeRoundOverScores()
        {
            // The steps run in order: counts, books, points, then round scores, so each one reads
            // the values stamped just before it.
            _state.StampPlayerCounts();
            _state.BooksCount();
            _state.total_all_points();
            _state.RoundScoresCalculate(true);
            _state.FireScoreChanged();
        }
        public Color textColor { get; set; } = Color.Cyan;
        // Guards DeckDealToHand against double-fire when a reconnect coincides with GAMEREADY.
        private int _lastDealtRoundNumber = -1;
        // Heckle stack slots are three independent lanes mapped onto bitmap_list indices 101-103.
        private int _nextHeckleSlot;
        private readonly int[] _heckleHeights = new int[3];
        // Measure the chat row at font 26 px.
        private const float _heckleMaxWidthPx = 880f;
        private const int HeckleSlots = 3;
        // The heckle stack is laid out between these two screen rows, newest at the bottom.
        private const int HeckleBottomY = 1078;
        private const int HeckleTopY = 875;
        private const int HeckleGapPx = 0;
        private const int HeckleMaxLinesPerMsg = 3;
        private const int HeckleDwellTicks = 16000;
        // An idle animation fires every 800–2100 idle ticks.
        private int _idleTickCounter = 0;
        private const int IdleMinimum = 800;
        private const int IdleRange = 1300;
        private readonly Random _rnd = new();
        private int _idleNextTrigger = 900;
        private readonly AsyncLock _cardLock = new();
        private int _moonerHoldTicks = 0;
        // Ticks a paused mooner is held on screen before the bananas are reset.
        private const int MoonerHoldTicks = 106;
        // Maps [seat, local seat] to the seat's position on this screen; -1 is the local player.
        private static readonly int[,] _PlayerIndexTransformMatrix = new[,]
        {
            { -1,  2,  1,  0 },
            {  0, -1,  2,  1 },
            {  1,  0, -1,  2 },
            {  2,  1,  0, -1 },
        };
        // Debounce for the PLAYER_CLICK broadcast (one per click, coalesced at 250 ms).
        private DateTime _lastPeckUtc = DateTime.MinValue;
        private static readonly TimeSpan PeckMinInterval = TimeSpan.FromMilliseconds(250);
        // Reset in deal_a_round and Reset.
        private int _dealtCardCount = 0;
        public InputManager(GameStateManager state,
                            RenderingManager render,
                            ServerSyncManager server,
                            ILoggerFactory loggerFactory)
        {
            _state  = state;
            _render = render;
            _server = server;
            _logger = loggerFactory.CreateLogger<InputManager>();
        }
        /// <summary>
        /// Clears the local card and input state back to a fresh client.
        /// </summary>
        public void Reset()
        {
            _lastDealtRoundNumber = -1;
            pileChoiceOpen = false;
            _dealtCardCount = 0;
            _nextHeckleSlot = 0;
            Array.Clear(_heckleHeights, 0, _heckleHeights.Length);
            _idleTickCounter = 0;
            _idleNextTrigger = 900;
            _moonerHoldTicks = 0;
            pecking = false;
            pecking2 = false;
            redeal_GO = null;
            textColor = Color.Cyan;
        }

        /// <summary>Whether local input may play cards: your turn and the table in play.</summary>
        private bool CanPlayCards =>
            _state.player_num == _state.currentTurnPlayer &&
            _state.mytable?.state == GameStateHandAndFoot.Running;
        public async Task mouse_was_clicked(Point mouse_pt)
        {
            bool canPlay = CanPlayCards;
            // Player-click broadcast (rate-limited)
            _ = PlayerClickBroadcast();
            // Top-most objects are checked from front to back. A hit on any visible one uses up
            // the click, so nothing beneath it reacts.
            for (int i = _render.top_most_go.Count - 1; i >= 0; i--)
            {
                GO g = _render.top_most_go[i];
                int w = _render.bitmap_list[g.image_index].Width;
                int h = _render.bitmap_list[g.image_index].Height;
                if (g.alpha != 0f && g.HitTest(new Size(w, h), mouse_pt, g.justify))
                    return;
            }
            for (int i = _state.end_of_round_go.Count - 1; i >= 0; i--)
            {
                GO g = _state.end_of_round_go[i];
                int w = _render.bitmap_list[g.image_index].Width;
                int h = _render.bitmap_list[g.image_index].Height;
                if (g.HitTest(new Size(w, h), mouse_pt, g.justify))
                    return;
            }
            // Hand cards — toggle selection.
            for (int i = 0; canPlay && i < _state.my_hand_go.Count; i++)
            {
                GO g = _state.my_hand_go[i];
                int w = _render.bitmap_list[g.image_index].Width;
                int h = _render.bitmap_list[g.image_index].Height;
                if (check_click_target(new Point(g.xpos, g.ypos), new(w, h), g.scale, mouse_pt))
                {
                    g.selected = !g.selected;
                    g.card.Bright = !(g.card.Bright);
                    g.alpha = g.selected ? 0.6f : 1.0f;
                    break;
                }
            }
            // Meld piles — add selected cards to the clicked meld.
            if (canPlay)
                for (int i = 0; i < _render.meld_points.Length; i++)
                {
                    Point p = _render.meld_points[i];
                    // The meld hit box is 88 by 274 around its point, for example ±44 by ±137.
                    if (check_click_target(p, new Size(88, 274), 1.0f, mouse_pt))
                    {
                        // A choice is open: the only thing that may touch the stack is the
                        // take. Answer the click with the buzzer rather than nothing.
                        if (pileChoiceOpen)
                        {
                            _render.QueueSound(snd.illegal);
                            break;
                        }
                        await add_to_a_meld(i);
                        if (_state.mytable.state == GameStateHandAndFoot.RoundOver)
                            break;
                        _state.total_all_points();
                        break;
                    }
                }
            // Background objects.
            for (int i = _render.background_go.Count - 2; i > 0; i--)
            {
                try
                {
                    GO g = _render.background_go[i];
                    if (g.alpha == 0) continue;
                    int w = _render.bitmap_list[g.image_index].Width;
                    int h = _render.bitmap_list[g.image_index].Height;
                    if (g.HitTest(new Size(w, h), mouse_pt, g.justify))
                        return;
                }
                catch (Exception ex)
                {
                    _logger.Error($"mouse_was_clicked background_go failed C:{i} — {ex.Message}");
                }
            }
            Point discard_pt = new(208, 579);
            bool clicked = check_click_target(discard_pt, new Size(97, 146), 1.0f, mouse_pt);
            if (canPlay && clicked)
            {
                if (pileChoiceOpen)
                    await PileTakeAsync();   // the face-up cards
                else
                    await discard_clicked(); // discard onto the pile
            }
        }
        /// <summary>Broadcast PLAYER_CLICK (peck) to the other clients. Rate-limited to ~4 Hz
        /// so a click storm cannot flood the animation queues.</summary>
        private async Task PlayerClickBroadcast()
        {
            DateTime now = DateTime.UtcNow;
            // Clicks within 250 ms of the last broadcast are dropped, about four per second at
            // most.
            if (now - _lastPeckUtc < PeckMinInterval)
                return;
            _lastPeckUtc = now;
            try
            {
                await _server.NotifyClientsAsync(EnumCallbackMessage.PLAYER_CLICK, _state.player_num);
            }
            catch (Exception ex)
            {
                _logger.Debug($"PLAYER_CLICK broadcast failed (non-fatal): {ex.Message}");
            }
        }
        bool check_click_target(Point p, Size size, float scale, Point location)
        {
            // The box is centered on p and scaled. For example, a 97 by 146 target at scale 1
            // spans ±48.5 by ±73, and the edges count as hits.
            float dx =  size.Width  / 2.0f * scale;
            float dy =  size.Height / 2.0f * scale;
            float x1 =  p.X - dx;
            float x2 =  p.X + dx;
            float y1 =  p.Y - dy;
            float y2 =  p.Y + dy;
            return location.X >= x1 && location.X <= x2
                && location.Y >= y1 && location.Y <= y2;
        }
        // Discard one selected card and end the turn.
        public async Task<bool> discard_clicked()
        {
            // Only one card may be discarded. More than one selected plays the failure sound, and
            // none selected reaches the illegal sound at the end.
            if (_state.SelectedCardsCount() > 1)
            {
                _render.QueueSound(snd.discard_failed);
                return false;
            }
            for (int i = 0; i < _state.my_hand_go.Count; i++)
            {
                if (_state.my_hand_go[i].selected)
                {
                    // Cards with sort order 13 or 14 can never be discarded.
                    if (_state.my_hand_go[i].card.Sort_order == 13 || _state.my_hand_go[i].card.Sort_order == 14)
                    {
                        _render.QueueSound(snd.illegal);
                        return false;
                    }
                    // Cannot discard the last card unless you can go out.
                    if (!_state.legal_to_go_out() && _state.my_foot_go.Count == 0 &&
                        _state.my_hand_go.Count == 1)
                    {
                        _render.QueueSound(snd.illegal);
                        return false;
                    }
                    GO g = _state.my_hand_go[i];
                    g.xdest = 208;
                    g.ydest = 579;
                    g.selected = false;
                    g.alpha = 1f;
                    g.scale = 1f;
                    g.type = BehaviorType.dynamic;
                    _state.discard_go.Add(g);
                    _state.my_hand_go.RemoveAt(i);
                    // A discard ends the turn, so the meld moves made this turn can no longer be
                    // undone.
                    _state.undo_items.Clear();
                    _state.math_value = 0;
                    math_changed?.Invoke(this, EventArgs.Empty);
                    _state.my_hand_go = _state.sort_cards(_state.my_hand_go);
                    _state.IncompleteMeldsReturnToHand();
                    _state.total_all_points();
                    // Melds below the minimum opening points all go back to the hand at the end of
                    // the turn.
                    if (_state.meldCardPoints < _state.minimumMeldPoints)
                        _state.AllMeldsReturnToHand();
                    _render.set_my_hand_go_dest();
                    // Emptying the hand with the foot still down picks the foot up straight away.
                    if (_state.my_hand_go.Count == 0 && _state.my_foot_go.Count != 0)
                    {
                        FootPickUp();
                        _state.undo_items.Clear();
                    }
                    _state.StampPlayerCounts();
                    _render.update_player_card_counts();
                    Player me = _state.player_num_to_player_table(_state.player_num);
                    if (me.foot_count == 0 && me.hand_count == 0)
                        _state.mytable.state = GameStateHandAndFoot.RoundOver;
                    // HandNumber counts turns, so this moves the table on to the next turn before
                    // upsyncing.
                    _state.mytable.HandNumber++;
                    _state.total_all_points();
                    if (_state.mytable.state == GameStateHandAndFoot.RoundOver)
                    {
                        // The scores are finalized before the round-over upsync so the server
                        // receives the finished tallies.
                        FinalizeRoundOverScores();
                        await _server.UpsyncRoundOverAsync();
                        await _server.DownsyncFullAsync();
                        await DownsyncDataApply();
                    }
                    else
                    {
                        await _server.UpsyncEndTurnAsync();
                    }
                    _render.TurnIndicatorUpdate();
                    _render.BookIndicatorsUpdate();
                    _render.QueueSound(snd.draw);
                    return true;
                }
            }
            _render.QueueSound(snd.illegal);
            return false;
        }
        public void undo_clicked()
        {
            if (_state.undo_items.Count == 0) return;
            undo u = _state.undo_items[^1];
            Card c = Card.From(u.card);
            int to_be_removed = CardIndexInMeldFind(u.dest, c.Sort_order);
            // Only meld moves, marked with source 20, are undone. The card is looked up by sort
            // order in the destination meld.
            if (u.source == 20)
            {
                _logger?.Debug($"Undo: looking for sort_order={u.card} in meld[{u.dest}] " +
                    $"which has {_state.melds_go[u.dest].Count} cards: " +
                    $"[{string.Join(",", _state.melds_go[u.dest].Select(g => g.card.Sort_order))}]");
                // A record whose card is no longer in the meld is dropped, so one stale record
                // cannot block the rest of the undo stack.
                if (to_be_removed < 0 || to_be_removed >= _state.melds_go[u.dest].Count)
                {
                    _logger?.Debug($"Undo: card not found! the_spot={to_be_removed}, skipping");
                    _state.undo_items.RemoveAt(_state.undo_items.Count - 1);
                    return;
                }
                int x = _state.melds_go[u.dest][to_be_removed].xpos;
                int y = _state.melds_go[u.dest][to_be_removed].ypos;
                _state.melds_go[u.dest].RemoveAt(to_be_removed);
                _render.MeldCardsPosition(u.dest);
                // The returned card starts at its old meld position and slides back into the
                // sorted hand.
                int i = _render.add_to_hand_go(c, _state.my_hand_go);
                _state.my_hand_go[i].xpos = x;
                _state.my_hand_go[i].ypos = y;
                _state.my_hand_go = _state.sort_cards(_state.my_hand_go);
                _render.set_my_hand_go_dest();
                _state.undo_items.RemoveAt(_state.undo_items.Count - 1);
                _render.BookIndicatorsUpdate();
                _state.math_value -= _state.CardPointValue(c);
                math_changed?.Invoke(this, EventArgs.Empty);
                _state.total_all_points();
                return;
            }
            _render.QueueSound(snd.illegal);
        }
        int CardIndexInMeldFind(int meld_index, int sort_order)
        {
            for (int i = 0; i < _state.melds_go[meld_index].Count; i++)
            {
                if (sort_order == _state.melds_go[meld_index][i].card.Sort_order)
                    return i;
            }
            return -1;
        }
        public async Task add_to_a_meld(int meld_index)
        {
            _logger.Debug("adding cards to meld_GB");
            int preMeldCount = _state.melds_go[meld_index].Count;
            await SelectedCardsMoveToMeld(_state.meld_ranks[meld_index], meld_index);
            _state.sort_cards(_state.melds_go[meld_index]);
            _render.MeldCardsPosition(meld_index);
            // Fire the dancer the moment a local meld becomes a clean book.
            if (_state.melds_go[meld_index].Count >= 7
                && preMeldCount < 7
                && !_state.MeldContainsWilds(_state.melds_go[meld_index]))
                DancerAnimationStart();
            // Update the meld icons: big icon at 7+ clean or dirty, small dot below 7.
            if (meld_index != 0)
            {
                if (_state.melds_go[meld_index].Count >= 7)
                {
                    if (_state.MeldContainsWilds(_state.melds_go[meld_index]))
                    {
                        _render.cleanIcon_GOs[meld_index - 1].alpha = 0; // hide the clean mask
                        _render.dirtyIcon_GOs[meld_index - 1].alpha = 1;
                    }
                    else
                    {
                        _render.cleanIcon_GOs[meld_index - 1].alpha = 1;
                    }
                }
                else if (_state.MeldContainsWilds(_state.melds_go[meld_index]))
                {
                    _render.dirtyDot_GOs[meld_index - 1].alpha = 1;
                }
                else
                {
                    _render.dirtyDot_GOs[meld_index - 1].alpha = 0;
                }
            }
            // If hand and foot are empty in a round still in play, go out when it is legal;
            // otherwise undo the last card move so my_hand_go is not empty.
            if (_state.my_hand_go.Count == 0 && _state.my_foot_go.Count == 0
                && _state.mytable.state == GameStateHandAndFoot.Running)
            {
                if (_state.legal_to_go_out())
                {
                    _state.mytable.state = GameStateHandAndFoot.RoundOver;
                    _state.mytable.HandNumber++;
                    FinalizeRoundOverScores();
                    await _server.UpsyncRoundOverAsync();
                    await _server.DownsyncFullAsync();
                    await DownsyncDataApply();
                }
                else
                {
                    undo_clicked();
                }
            }
        }
        // Move all selected hand cards into the target meld (filtered by wild rule).
        async Task SelectedCardsMoveToMeld(int arank, int meld_index)
        {
            // Iterate backwards so RemoveAt doesn't crash or skip cards during the pull.
            for (int i = _state.my_hand_go.Count - 1; i >= 0; i--)
            {
                if (!_state.my_hand_go[i].selected) continue;
                _state.my_hand_go[i].alpha = 1;
                _state.my_hand_go[i].type = BehaviorType.dynamic;
                _state.my_hand_go[i].bonus_effect = 0;
                _state.my_hand_go[i].selected = false;
                // Cards the wild rule refuses, or whose rank does not match, stay in the hand but
                // lose their selection.
                if (!_state.CanAddWildToMeld(_state.melds_go[meld_index], _state.my_hand_go[i].card.Rank)) continue;
                Rank r = _state.my_hand_go[i].card.Rank;
                // Only the meld's own rank or a wild, a two or a joker, may join it.
                if (arank != (int)r && r != Rank.Two && r != Rank.Joker) continue;
                // A meld of rank 3 refuses black threes and every wild.
                if (arank == 3 && (_state.my_hand_go[i].card.Suit == Suit.Spades
                                   || _state.my_hand_go[i].card.Suit == Suit.Clubs
                                   || r == Rank.Two || r == Rank.Joker))
                {
                    _state.my_hand_go[i].selected = false;
                    _state.my_hand_go[i].alpha = 1;
                    continue;
                }
                Card movedCard = _state.my_hand_go[i].card;
                _state.melds_go[meld_index].Add(_state.my_hand_go[i]);
                _state.my_hand_go.RemoveAt(i);
                // Send the clean/dirty sound based on contents after this add.
                // Reaching exactly 7 clean fires makeclean; 7 dirty fires makedirty.
                if (_state.melds_go[meld_index].Count == 7)
                {
                    if (_state.MeldContainsWilds(_state.melds_go[meld_index]))
                    {
                        _render.QueueSound(snd.makedirty);
                        await _server.SendSoundAsync(snd.makedirty, _state.player_num);
                    }
                    else
                    {
                        _render.QueueSound(snd.makeclean);
                        await _server.SendSoundAsync(snd.makeclean, _state.player_num);
                        DancerAnimationStart();
                    }
                }
                bool undo_allowed = true;
                // A three moved to a meld is replaced at once by a card from the shoe, and that
                // move cannot be undone.
                if (movedCard.Rank == Rank.Three)
                {
                    undo_allowed = false;
                    movedCard = await DeckCardGet();
                    _render.add_to_hand_go(movedCard, _state.my_hand_go);
                    i += 1;
                }
                if (undo_allowed)
                {
                    undo u = new()
                    {
                        card = movedCard.Sort_order,
                        dest = meld_index,
                        source = 20,
                    };
                    _state.undo_items.Add(u);
                    _state.math_value += _state.CardPointValue(movedCard);
                    math_changed?.Invoke(this, EventArgs.Empty);
                }
                _state.my_hand_go = _state.sort_cards(_state.my_hand_go);
                _render.set_my_hand_go_dest();
            }
            _state.total_all_points();
            // Melds left incomplete go back to the hand when the hand runs out.
            if (_state.my_hand_go.Count == 0)
                _state.IncompleteMeldsReturnToHand();
            // The foot is picked up only once the team's meld points meet the minimum.
            if (_state.my_hand_go.Count == 0 && _state.my_foot_go.Count != 0
                && _state.meldCardPoints >= _state.minimumMeldPoints)
                FootPickUp();
            _render.update_player_card_counts();
            _state.BooksCount();
        }
        void FootPickUp()
        {
            if (_state.my_foot_go.Count > 0)
            {
                // Only the first 13 foot cards are moved to the foot's screen position before they
                // join the hand.
                for (int i = 0; i < _state.my_foot_go.Count && i < 13; i++)
                {
                    _state.my_foot_go[i].xpos = 1850;
                    _state.my_foot_go[i].ypos = 930;
                }
                _state.my_hand_go.Clear();
                _state.my_hand_go.AddRange(_state.my_foot_go);
                // Sort the combined hand and foot cards.
                _state.sort_cards(_state.my_hand_go);
                _render.set_my_hand_go_dest();
                _state.my_foot_go.Clear();
                ScoreChanged?.Invoke(this, EventArgs.Empty);
            }
            // Picking up the foot clears the undo stack, so cards cannot be moved back out of
            // melds afterwards.
            _state.undo_items.Clear();
            // The clap is sent fire-and-forget, and the local foot pile is hidden straight away.
            _server.SendSoundAsync(snd.clap, _state.player_num);
            _render.foot_GOs[0].alpha = 0;
        }

        public async Task draw_from_shoe()
        {
            // Every road to the shoe runs through this line, so closing the choice here keeps
            // any draw from getting past TurnRules.PileTakeAllowed.
            PileChoiceClose();
            // PileChoiceClose runs before the guard, so even a draw that is refused still
            // withdraws an open pile offer.
            if (!CanPlayCards || turnDrawBusy) return;
            // Server-authoritative draw: the server deals this turn's cards.
            TableHandAndFoot table = _state.mytable;
            Player style = _state.player_num_to_player_table(_state.player_num);
            // One draw per seat per (round, hand). A repeat from a downsync or rejoin stops here.
            if (style.TurnDrawnFor(table.RoundNumber, table.HandNumber)) return;
            turnDrawBusy = true;
            try
            {
                // A player who is in the foot draws three cards, otherwise two.
                int needed = _state.my_foot_go.Count == 0 ? 3 : 2; // three once in the foot
                var ddd = await _server.CardsTurnDrawAsync(needed);
                // The server dealing fewer cards than needed means the shoe is empty. The round
                // ends and is scored as it stands.
                if (ddd.Item1.Count < needed)
                {
                    // The shoe cannot cover this draw: the round is over for scoring.
                    _state.mytable.state = GameStateHandAndFoot.RoundOver;
                    _state.mytable.HandNumber++;
                    FinalizeRoundOverScores();
                    await _server.UpsyncRoundOverAsync();
                    await _server.DownsyncFullAsync();
                    await DownsyncDataApply();
                    return;
                }
                // The drawn list is copied before DeckDealToHand so the record stored on the seat
                // keeps all of the drawn cards.
                List<int> drawnCards = new(ddd.Item1);
                await _render.DeckDealToHand(_state.my_hand_go, ddd, needed, false, true);
                _state.my_hand_go = _state.sort_cards(_state.my_hand_go);
                _render.set_my_hand_go_dest();
                _render.update_deck_count();
                _render.update_player_card_counts();
                _state.total_all_points();
                // Record the draw on your own table seat.
                style.drawn_round = table.RoundNumber;
                style.drawn_hand_number = table.HandNumber;
                style.drawn_cards = drawnCards;
                _logger.Info($"DRAW DONE: got {drawnCards.Count} cards, handAfter={_state.my_hand_go.Count}");
            }
            finally { turnDrawBusy = false; }
        }

        /// <summary>
        /// Drives the opening draw. Where the table is offering the pile, the offer goes up
        /// and the draw waits for the choice; elsewhere it goes ahead on its own.
        /// </summary>
        async Task TurnDrawStart()
        {
            // With a pile offer, the opening draw waits for the player. A later discard-pile click
            // takes the pile and any other route draws from the shoe.
            if (PileTakeOffered())
            {
                pileChoiceOpen = true;
                _render.PileChoicePulse(true);
                _render.QueueSound(snd.turn);
                _logger.Info("TURN START: discard pile on offer - waiting for the player to choose");
                return;
            }
            await draw_from_shoe();
        }

        /// <summary>
        /// Whether to offer taking the discard pile at the top of the turn: optional pile rule
        /// in force, your own turn, not in AI mode, nothing yet drawn this turn, and the take
        /// allowed by TurnRules.PileTakeAllowed.
        /// </summary>
        bool PileTakeOffered()
        {
            TableHandAndFoot table = _state.mytable;
            // A table without the AllowTakeDiscardPile option never offers the pile.
            if (table == null || !table.Options.HasFlag(HandAndFootGameOptions.Discard_pile_pickup))
                return false;
            if (!CanPlayCards || _state.ai_mode)
                return false;
            Player seat = _state.player_num_to_player_table(_state.player_num);
            if (seat.TurnDrawnFor(table.RoundNumber, table.HandNumber))
                return false;

            List<HandAndFoot.GameCore.Card> cards = new List<HandAndFoot.GameCore.Card>();
            foreach (int sortOrder in table.discard_pile)
                cards.Add(HandAndFoot.GameCore.Card.CardForWireValue(sortOrder));
            List<HandAndFoot.GameCore.Card> hand = new List<HandAndFoot.GameCore.Card>();
            foreach (GO go in _state.my_hand_go)
                hand.Add(HandAndFoot.GameCore.Card.CardForWireValue(go.card.Sort_order));

            bool haveMeldCards = false;
            Team team = _state.TeamForPlayer(_state.player_num);
            // The pile rule receives whether the team has any meld yet, checked over ranks 1 to
            // 11. Slot 0 is not looked at.
            for (int r = 1; r < 12; r++)
                if (team.Team_melds[r].Count > 0)
                    haveMeldCards = true;
            string why;
            return TurnRules.PileTakeAllowed(cards, hand, haveMeldCards, out why);
        }

        /// <summary>Closes the pile choice and clears the pulse.</summary>
        void PileChoiceClose()
        {
            if (!pileChoiceOpen) return;
            pileChoiceOpen = false;
            _render.PileChoicePulse(false);
        }

        /// <summary>The Take click: the server moves the whole stack into one of your melds, or refuses it.</summary>
        async Task PileTakeAsync()
        {
            // This shares the draw flag, so a take and a shoe draw cannot run at the same time.
            if (turnDrawBusy) return;
            PileTakeResult taken = null;
            string refusal = null;
            turnDrawBusy = true;
            try
            {
                taken = await _server.CardsPileTakeAsync();
            }
            catch (InvalidOperationException ex)
            {
                refusal = ex.Message;
            }
            finally { turnDrawBusy = false; }

            // The choice is closed whatever the outcome, so a refused take falls straight through
            // to a normal shoe draw.
            PileChoiceClose();
            if (taken == null)
            {
                _logger.Warn("PILE TAKE refused by the server: " + refusal + " - drawing from the shoe instead");
                _render.QueueSound(snd.illegal);
                await draw_from_shoe();
                return;
            }
            await PileTakeApply(taken);
        }

        /// <summary>Puts a finished take on the table: the stack flies into the meld and the hand picks up its part.</summary>
        async Task PileTakeApply(PileTakeResult taken)
        {
            TableHandAndFoot table = _state.mytable;
            int meldIndex = taken.Slot;
            // The count before the take lets the clean or dirty sound fire only when this take
            // carries the meld past 7.
            int beforeCount = _state.melds_go[meldIndex].Count;

            // The first meld card is the pile's top card; the rest come out of the hand.
            for (int i = 1; i < taken.MeldCards.Count; i++)
            {
                GO found = HandCardTake(taken.MeldCards[i]);
                if (found == null)
                    _logger.Error($"PILE TAKE: card {taken.MeldCards[i]} is not in the hand on screen - the hand is out of step with the server");
                else
                    _state.melds_go[meldIndex].Add(found);
            }
            Card top = Card.From(taken.MeldCards[0]);
            // The pile's top card gets a new object at the pile position, so it flies from the
            // pile into the meld.
            GO onThePile = _render.create_go(_render.get_image_index(top), 208, 579, 208, 579,
                0, 0, 1f, 0, 0, BehaviorType.dynamic);
            onThePile.card = top;
            _state.melds_go[meldIndex].Add(onThePile);
            _state.sort_cards(_state.melds_go[meldIndex]);
            _render.MeldCardsPosition(meldIndex);

            foreach (int drawn in taken.HandCards)
            {
                int handIndex = _render.add_to_hand_go(Card.From(drawn), _state.my_hand_go);
                _state.my_hand_go[handIndex].xpos = 208;
                _state.my_hand_go[handIndex].ypos = 579;
            }
            _state.my_hand_go = _state.sort_cards(_state.my_hand_go);
            _render.set_my_hand_go_dest();

            // The pile on screen takes whatever the server left in it.
            DiscardPileRebuild(taken.DiscardPile);
            table.discard_pile = new List<int>(taken.DiscardPile);
            // An empty pile leaves 0 as the top discard.
            table.discard = taken.DiscardPile.Count > 0 ? taken.DiscardPile[^1] : 0;

            Player me = _state.player_num_to_player_table(_state.player_num);
            me.drawn_round = table.RoundNumber;
            me.drawn_hand_number = table.HandNumber;
            me.drawn_cards = new List<int>(taken.HandCards);
            // The take is recorded like a draw, so TurnDrawnFor blocks any further draw this turn.
            me.drawn_pile_meld = new List<int>(taken.MeldCards);

            // The old undo records were keyed to melds_go contents that no longer exist.
            _state.undo_items.Clear();

            _render.QueueSound(snd.meld);
            if (beforeCount < 7 && _state.melds_go[meldIndex].Count >= 7)
            {
                if (_state.MeldContainsWilds(_state.melds_go[meldIndex]))
                {
                    _render.QueueSound(snd.makedirty);
                    await _server.SendSoundAsync(snd.makedirty, _state.player_num);
                }
                else
                {
                    _render.QueueSound(snd.makeclean);
                    await _server.SendSoundAsync(snd.makeclean, _state.player_num);
                    DancerAnimationStart();
                }
            }

            _state.BooksCount();
            _render.BookIndicatorsUpdate();
            _state.StampPlayerCounts();
            _render.update_player_card_counts();
            _state.total_all_points();
            _logger.Info($"PILE TAKE DONE: meld[{meldIndex}] +{taken.MeldCards.Count}, hand +{taken.HandCards.Count}, pile left {taken.DiscardPile.Count}");
        }

        /// <summary>Removes one card from the hand and hands back its object so the meld column can take it.</summary>
        GO HandCardTake(int sortOrder)
        {
            for (int i = 0; i < _state.my_hand_go.Count; i++)
            {
                GO go = _state.my_hand_go[i];
                if (go.card.Sort_order != sortOrder) continue;
                _state.my_hand_go.RemoveAt(i);
                go.selected = false;
                go.alpha = 1;
                go.type = BehaviorType.dynamic;
                go.bonus_effect = 0;
                return go;
            }
            return null;
        }

        /// <summary>Redraws the discard pile from the server's stack, bottom first so the top card shows on top.</summary>
        void DiscardPileRebuild(List<int> pile)
        {
            _state.discard_go.Clear();
            foreach (int sortOrder in pile)
            {
                Card c = Card.From(sortOrder);
                GO go = new()
                {
                    xdest = 208, ydest = 579,
                    xpos = 208, ypos = 579,
                    selected = false,
                    alpha = 1f,
                    scale = 1f,
                    card = c,
                    image_index = _render.get_image_index(c),
                };
                _state.discard_go.Add(go);
            }
        }

        // Draws a card from the shared shoe.
        async Task<Card> DeckCardGet(int num = 1)
        {
            var (result, _) = await _server.GetCardsAsync(num);
            Card c = Card.From(result[0]);
            // Only the first card is returned, whatever num asks for.
            _render.update_deck_count();
            return c;
        }
        /// <summary>Next-turn notification: serialised on the turn gate, then the table is downsynced.</summary>
        public async Task turn_change(int Current_turn)
        {
            // A turn number at or below the last played one is a finished turn echoing back
            // or a replay of one already processed.
            if (Current_turn <= _state.lastPlayedHandNumber)
            {
                _logger.Debug($"turn_change DROP: Current_turn={Current_turn} <= lastPlayed={_state.lastPlayedHandNumber}");
                _state.lastTurnWasMine = false;
                return;
            }
            // Serialised: a second notification that lands while this turn is still being
            // processed waits for the current one to finish.
            await _state._turnGate.WaitAsync();
            try
            {
                // Re-check under the gate: the notification this one raced may be exactly
                // the turn already processed.
                if (Current_turn <= _state.lastPlayedHandNumber)
                {
                    _logger.Debug($"turn_change STALE after gate");
                    return;
                }
                _logger.Info($"turn_change RUN: Current_turn={Current_turn}");
                await TurnChangeProcessAsync();
                // The last played turn is taken from the downsynced table, not from Current_turn,
                // so it follows the server's HandNumber.
                _state.lastPlayedHandNumber = _state.mytable.HandNumber;
            }
            finally
            {
                _state._turnGate.Release();
            }
        }

        /// <summary>
        /// Downsyncs and rebuilds the card display under RenderLock.
        /// </summary>
        async Task TurnChangeProcessAsync()
        {
            // Pauses rendering draws for the whole downsync so the meld column
            // never belongs to two turns at once.
            await using var _rc = await _state.RenderLock.LockAsync();
            try { await _server.DownsyncFullAsync(); await DownsyncDataApply(); }
            catch (Exception ex) { _logger.Error($"change_turn_async failed: {ex.Message}"); }
        }
        public async Task deal_a_round()
        {
            foreach (GO go in _render.winner_GOs)
                go.alpha = 0;
            // Stats: capture pid before any long awaits
            _state.pid = Factory.Resolve<IDemiGod>().UserId;
            try
            {
                // The deal runs under RenderLock so a round-reset downsync cannot replace
                // table.the_deck in the middle of the deal.
                await using var _rd = await _state.RenderLock.LockAsync();
                _logger.Info($"deal_a_round: start P{_state.player_num}");
                await _server.DownsyncFullAsync();
                // Verify the freshly downsynced deck is full (192 cards) and the RoundNumber is
                // valid before dealing; otherwise re-pull.
                for (int retry = 0; retry < 3; retry++)
                {
                    int deckCount = _state.mytable?.the_deck?.Count ?? 0;
                    int deckRound = _state.mytable?.RoundNumber ?? -1;
                    // A deal only goes ahead on a full 192-card deck and a RoundNumber from 0 to
                    // 3. After three failed re-pulls at 300 ms each, the checks below decide what
                    // happens.
                    if (deckCount >= 192 && deckRound >= 0 && deckRound < 4) break;
                    _logger.Warn($"deal_a_round: deck={deckCount} RoundNumber={deckRound}, retry {retry + 1}");
                    await Task.Delay(300);
                    await _server.DownsyncFullAsync();
                }
                _logger.Info($"deal_a_round: deck={_state.mytable?.the_deck?.Count ?? 0} RoundNumber={_state.mytable?.RoundNumber}");
                int currentRound = _state.mytable?.RoundNumber ?? -1;
                // A reconnect and GAMEREADY can both start a deal for the same round. The second
                // one stops here.
                if (currentRound == _lastDealtRoundNumber)
                {
                    _logger.Warn($"deal_a_round: ignoring duplicate (RoundNumber={currentRound})");
                    return;
                }
                // Refuse to deal from a deck too short for a hand and a foot; the round guard
                // stays unset so a later downsync can retry.
                int dealDeckCount = _state.mytable?.the_deck?.Count ?? 0;
                // The 26 cards are 13 for the foot and 13 for the hand. A shorter deck cannot
                // supply both.
                if (dealDeckCount < 26)
                {
                    _logger.Warn($"deal_a_round: only {dealDeckCount} cards (< {26}) — deferring deal for retry/recovery.");
                    return;
                }
                // Clear existing hands before dealing so a redeal does not keep the previous
                // round's cards.
                _state.mytable.Team1.Player1.hand_cards.Clear();
                _state.mytable.Team1.Player1.foot_cards.Clear();
                _state.mytable.Team1.Player2.hand_cards.Clear();
                _state.mytable.Team1.Player2.foot_cards.Clear();
                _state.mytable.Team2.Player1.hand_cards.Clear();
                _state.mytable.Team2.Player1.foot_cards.Clear();
                _state.mytable.Team2.Player2.hand_cards.Clear();
                _state.mytable.Team2.Player2.foot_cards.Clear();
                _state.ResetForNewRound();
                // Track current round
                _state.round_num = _state.mytable.RoundNumber;
                _state.total_all_points();
                // Reset all clean/dirty meld status indicators to hidden for the new round.
                for (int i = 0; i < 11; i++)
                {
                    _render.dirtyIcon_GOs[i].alpha = 0;
                    _render.cleanIcon_GOs[i].alpha = 0;
                    _render.dirtyIcon_them_GOs[i].alpha = 0;
                    _render.cleanIcon_them_GOs[i].alpha = 0;
                    _render.dirtyDot_GOs[i].alpha = 0;
                    _render.dirtyDot_them_GOs[i].alpha = 0;
                }
                // Show all four foot piles for the new round.
                _render.foot_GOs[0].alpha = 1;
                _render.foot_GOs[1].alpha = 1;
                _render.foot_GOs[2].alpha = 1;
                _render.foot_GOs[3].alpha = 1;
                _state.isInFoot = false;
                _dealtCardCount = 0;
                // One server round trip deals all 26 cards for this player (foot and hand).
                _logger.Info($"Getting {26} cards");
                (List<int> somecards,int moar) = await _server.DealCardsAsync(26);
                _logger.Warn($"Got them left:{moar}");
                if (somecards.Count < 26)
                {
                    _logger.Error($"deal_a_round: server returned {somecards.Count}/{26} cards — deferring (deck drained mid-deal).");
                    return; // no change to the guard: a later downsync retries
                }
                // Only after a full deal mark this round as dealt, so a partial deal may retry.
                _lastDealtRoundNumber = currentRound;
                if (currentRound == 0)
                {
                    StatsUpdateRequest r = new StatsUpdateRequest(_state.pid, 0, 0, 0, 0, 0, 0, 1, true);
                    var proxy = Factory.Resolve<GameServiceProxy>();
                    await proxy.StatsUpdateAsync(r);
                }
                await _render.DeckDealToHand(_state.my_foot_go, (somecards, moar), 13, false, false);
                somecards.Sort();
                await _render.DeckDealToHand(_state.my_hand_go, (somecards, moar), 13, true, false);
                _render.set_my_hand_go_dest();
                // The deck must mirror what was actually dealt: cut everything past the 26 dealt.
                if (_state.mytable.the_deck.Count > 166)
                    _state.mytable.the_deck.RemoveRange(166, _state.mytable.the_deck.Count - 166);
                _render.deck_left = 166;
                // Stamp this table's counts, then upsync the dealt hands so every client's
                // table agrees on the cards for the new round.
                _state.StampPlayerCounts();
                Player mine = _state.player_num_to_player_table(_state.player_num);
                mine.hand_cards = _state.CollectHandCards();
                mine.foot_cards = _state.CollectFootCards();
                await _server.UpsyncCardsAsync();
                // The first turn follows the table's HandNumber.
                _state.currentTurnPlayer = _state.mytable.HandNumber;
                // Only the seat that opens this round starts its draw. The 500 ms delay lets the
                // dealt cards land first.
                if (_state.player_num == _state.round_num)
                {
                    await Task.Delay(500);
                    await TurnDrawStart();
                }
                _render.TurnIndicatorUpdate();
                _render.display_round();
                _render.update_deck_count();
                _render.update_player_card_counts();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception in deal_a_round");
                Error?.Invoke(this, new ExceptionEventArgs(ex, "Exception in deal a round"));
            }
        }
        public async Task button_redeal_Click(bool anybody = false)
        {
            // Only seat 0 runs the setup, unless a caller forces it with anybody.
            if (!anybody && _state.player_num != 0) return;
            // RenderLock (async) holds off the frame loop while the round is set up.
            await using var _rr = await _state.RenderLock.LockAsync();
            if (!anybody)
            {
                // Refresh the table before the guard reads it.
                await _server.DownsyncFullAsync();
                // A duplicate GAMEREADY must not run the setup block again on a started game.
                if (_state.mytable.GameStarted)
                {
                    _logger.Warn("button_redeal_Click: game already started (duplicate GAMEREADY) — skipping deal.");
                    return;
                }
            }
            _state.votes_for_next_round = 0;
            TableHandAndFoot t = _state.mytable;
            // Steps through rounds 0 to 3 and wraps back to 0. After GameReady sets round_num to
            // -1, the first setup lands on round 0.
            _state.round_num = (_state.round_num + 1) % 4;
            t.HandNumber = _state.round_num;
            t.discard = 0;
            t.GameStarted = true;
            t.Team1.count = 0;
            t.Team2.count = 0;
            t.Team1.red_3_value = 0;
            t.Team2.red_3_value = 0;
            t.Team1.clean_books_value = 0;
            t.Team2.clean_books_value = 0;
            t.Team1.dirty_books_value = 0;
            t.Team2.dirty_books_value = 0;
            t.Team1.Player1.hand_count = 13;
            t.Team2.Player1.hand_count = 13;
            t.Team1.Player2.hand_count = 13;
            t.Team2.Player2.hand_count = 13;
            t.Team1.Player1.foot_count = 13;
            t.Team2.Player1.foot_count = 13;
            t.Team1.Player2.foot_count = 13;
            t.Team2.Player2.foot_count = 13;
            // Round scores and grand totals are cleared only when a new game starts at round 0.
            // Later rounds keep adding to the totals.
            if (_state.round_num == 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    t.Team1.round_score[i] = 0;
                    t.Team2.round_score[i] = 0;
                }
                t.Team1.Grand_total = 0;
                t.Team2.Grand_total = 0;
            }
            // Clear all melds.
            for (int r = 0; r < 12; r++) t.Team1.Team_melds[r].Clear();
            for (int r = 0; r < 12; r++) t.Team2.Team_melds[r].Clear();
            t.state = GameStateHandAndFoot.Running;
            // Push the round setup, reset the cards and tell every client to move to the next round.
            await _server.UpsyncDealSetupAsync(_state.round_num == 0, _state.round_num);
            await _server.CardsResetAsync();
            await _server.NotifyClientsAsync(EnumCallbackMessage.DEALROUND);
        }
        public async Task DownsyncDataApply()
        {
            _logger.Debug("acting on latest downsync");
            _render.TurnIndicatorUpdate();
            _render.update_deck_count();
            _render.update_player_card_counts();
            TableHandAndFoot table = _state.mytable;
            _logger.Info($"DOWNSYNC CHECK: whos_turn={_state.currentTurnPlayer} player_num={_state.player_num} HandNumber={table.HandNumber} lastPlayed={_state.lastPlayedHandNumber}");
            // Draw only for table.HandNumber > lastPlayedHandNumber. A downsync carrying the turn
            // back just after an END_TURN must NOT re-trigger the draw on the previous player.
            if (_state.currentTurnPlayer == _state.player_num
                && table.state != GameStateHandAndFoot.RoundOver
                && _state.my_hand_go.Count != 0
                && table.HandNumber > _state.lastPlayedHandNumber)
                await TurnDrawStart();
            try
            {
                // The client that just ended its own turn already has its melds on screen;
                // rebuilding from the table would fling every card back into the deal pile.
                if (_state.lastTurnWasMine)
                {
                    _state.lastTurnWasMine = false;
                }
                else
                {
                    // Rebuild the discard pile from the server's stack.
                    DiscardPileRebuild(table.discard_pile);
                    // Snapshot each team's per-meld counts before the lists are rebuilt so the
                    // animation fires only on the transition INTO a non-wild 7+ clean meld.
                    int[] team1_prev_counts = new int[12];
                    // The previous counts must be read before Clear, otherwise every meld would
                    // look new and the dancer would fire on every downsync.
                    for (int i = 0; i < 12; i++) team1_prev_counts[i] = _state.melds_go[i].Count;
                    // Seats 0 and 2 belong to Team1 and seats 1 and 3 to Team2. melds_go always
                    // shows the local seat's team and them_melds_go the other team.
                    Team team1 = (_state.player_num == 0 || _state.player_num == 2) ? table.Team1 : table.Team2;
                    for (int i = 0; i < 12; i++)
                    {
                        _state.melds_go[i].Clear();
                        foreach (int c in team1.Team_melds[i])
                        {
                            Card cc = Card.From(c);
                            GO g = new()
                            {
                                card = cc,
                                image_index = _render.get_image_index(cc),
                                scale = 1.0f,
                                type = BehaviorType.dynamic,
                            };
                            _state.melds_go[i].Add(g);
                        }
                        _state.sort_cards(_state.melds_go[i]);
                        // Rebuilt meld cards have no set position, and MeldCardsPosition places
                        // them.
                        _render.MeldCardsPosition(i, true, _state.melds_go, false);
                    }
                    // Fire the dancer on the transition INTO a non-wild 7+ clean meld for this player's team.
                    for (int idx = 1; idx < 12; idx++)
                    {
                        if (_state.melds_go[idx].Count >= 7 && team1_prev_counts[idx] < 7 &&
                            !_state.MeldContainsWilds(_state.melds_go[idx]))
                        {
                            DancerAnimationStart();
                            break; // one fire per downsync is enough
                        }
                    }
                    int[] team2_prev_counts = new int[12];
                    for (int i = 0; i < 12; i++) team2_prev_counts[i] = _state.them_melds_go[i].Count;
                    Team team2 = (_state.player_num == 0 || _state.player_num == 2) ? table.Team2 : table.Team1;
                    for (int i = 0; i < 12; i++)
                    {
                        _state.them_melds_go[i].Clear();
                        foreach (int c in team2.Team_melds[i])
                        {
                            Card cc = Card.From(c);
                            // Opponent cards start at 330, 200 so they fly in from that side.
                            GO g = new()
                            {
                                card = cc,
                                image_index = _render.get_image_index(cc),
                                xpos = 330,
                                ypos = 200,
                                scale = 1.0f,
                                type = BehaviorType.dynamic,
                            };
                            _state.them_melds_go[i].Add(g);
                        }
                        _state.sort_cards(_state.them_melds_go[i]);
                        _render.MeldCardsPosition(i, true, _state.them_melds_go, true);
                    }
                    // Fire the mooner on the transition INTO a non-wild 7+ clean meld for the opponent team.
                    for (int idx = 1; idx < 12; idx++)
                    {
                        if (_state.them_melds_go[idx].Count >= 7 && team2_prev_counts[idx] < 7 &&
                            !_state.MeldContainsWilds(_state.them_melds_go[idx]))
                        {
                            MoonerAnimationStart();
                            break;
                        }
                    }
                    _render.BookIndicatorsUpdate();
                }
            }
            catch (Exception ex) { _logger.Error(ex, "downsync processing failure"); }

            // Round-over panel.
            if (table.state == GameStateHandAndFoot.RoundOver)
            {
                // Round 3 is the last of four rounds, so it gets the game-end sound instead of the
                // hand-end one.
                _render.QueueSound((_state.round_num == 3) ? snd.gameover : snd.roundover);
                _state.end_of_round_go.Clear();
                _state.votes_for_next_round = 0;
                _render.build_round_over_bitmap();
                GO g = _render.create_go(art_index.round_over_box,
                    -450, 430, 900, 430, 30, 0, 1f, 0, 0, BehaviorType.normal);
                // Clicking the panel slides it and the redeal button on and off screen together.
                g.Clicked += (S, E) => { RoundOverPanelToggle(_state.end_of_round_go.Count); };
                _state.end_of_round_go.Add(g);
                GO b = _render.create_go(art_index.redeal, -500, 655, 850, 655, 30, 0, 2f, 0, 0, BehaviorType.normal);
                b.alpha = 1;
                b.Clicked += (S, E) => { _ = vote_for_next_round();  };
                redeal_GO = b;
                _state.end_of_round_go.Add(b);
                _state.RoundScoresCalculate(true);
                _state.FireScoreChanged();
                int win = 0;
                // Only the current round's scores decide the round result. A tie counts as a win
                // for Team2's seats, since team1_won is a strict greater-than.
                bool team1_won = table.Team1.round_score[_state.round_num] > table.Team2.round_score[_state.round_num];
                if ((_state.player_num == 0 || _state.player_num == 2) && team1_won)
                    win = 1;
                if (_state.player_num == 1 || _state.player_num == 3)
                {
                    if (!team1_won)
                        win = 1;
                }
                // The domination flag is set when this player ended the round with an empty foot.
                int domination = (_state.my_foot_go.Count == 0) ? 1 : 0;
                int full_win_us = 0, full_win_them = 0;
                int my_grandtotal = 0;
                // Grand totals and game wins are reported only after the last round. Earlier
                // rounds send zeros for them.
                if (_state.round_num == 3)
                {
                    my_grandtotal = (_state.player_num == 0 || _state.player_num == 2) ? table.Team1.Grand_total : table.Team2.Grand_total;
                    if (_state.player_num == 0 || _state.player_num == 2)
                    {
                        if (table.Team1.Grand_total > table.Team2.Grand_total)
                            full_win_us = 1;
                        else 
                            full_win_them = 1;
                    }
                    else
                    {
                        if (table.Team2.Grand_total > table.Team1.Grand_total)
                            full_win_us = 1;
                        else
                            full_win_them = 1;
                    }
                }
                StatsUpdateRequest r = new StatsUpdateRequest(_state.pid, full_win_us, full_win_them, 1, win, domination, my_grandtotal, 0, true);
                var proxy = Factory.Resolve<GameServiceProxy>();
                // The stats call is fire-and-forget so the round-end panel is not held up waiting
                // on the network.
                _ = proxy.StatsUpdateAsync(r);
            }
            if (table.state != GameStateHandAndFoot.RoundOver && _state.player_num == _state.currentTurnPlayer)
            {
                // A turn that opens on a pile choice keeps the pulse going instead of beeping.
                if (pileChoiceOpen)
                    _render.PileChoicePulse(true);
                else
                    _render.QueueSound(snd.beep);
            }
            if (table.state != GameStateHandAndFoot.RoundOver)
                _state.total_all_points();
            // Show winners.
            show_winners();
            _logger.Debug("Done processing downsync data");
        }
        async Task vote_for_next_round()
        {
            // Guard against repeat clicks sending a duplicate vote.
            if ((_state.votes_for_next_round & (1 << _state.player_num)) != 0) return;
            await _server.VoteForNextRoundAsync();
        }

        /// <summary>
        /// Tallies a seat's vote for the next round.
        /// </summary>
        public Task VoteRoundHandlerAsync(int pnum)
        {
            // Anything outside seats 0 to 3 is ignored so the shift never sets a bit outside the
            // four seats.
            if (pnum < 0 || pnum > 3)
                return Task.CompletedTask;
            _state.votes_for_next_round |= (1 << pnum);
            _logger.Info($"Player {pnum} voted (votes=0b{Convert.ToString(_state.votes_for_next_round, 2).PadLeft(4, '0')})");
            // Redraw the round-over panel so the vote count is visible.
            if (_state.mytable?.state == GameStateHandAndFoot.RoundOver)
                _render.build_round_over_bitmap();
            return Task.CompletedTask;
        }

        void RoundOverPanelToggle(int index)
        {
            GO g = _state.end_of_round_go[0];
            // The panel rests at 900 when shown and -450 when hidden. Testing against 890 treats
            // any position near the shown spot as shown.
            if (g.xdest >= 890)
            {
                g.xdest = -450;
                if (redeal_GO != null)
                    redeal_GO.xdest = -500;
            }
            else
            {
                g.xdest = 900;
                if (redeal_GO != null)
                    redeal_GO.xdest = 850;
            }
        }

        public void SoundHandler(int my_int, int pnum)
        {
            // The seat that made the sound already queued it locally, so its own echo is skipped.
            if (_state.player_num == pnum)
                return;
            _render.QueueSound((snd)my_int);
        }
        public async Task ChatMessageShow(string who_sent, string msg)
        {
            _logger.Debug($"{who_sent}     {msg}");
            // Ring is a signal, not a heckle: it rings on the player whose turn it is
            // and puts nothing on the screen.
            if (string.Equals(msg, "fring", StringComparison.OrdinalIgnoreCase))
            {
                if (_state.player_num == _state.currentTurnPlayer)
                {
                    _render.flash_GO.timer = 20;
                    _render.QueueSound(snd.ring);
                }
                return;
            }
            if (string.Equals(msg, "ring", StringComparison.OrdinalIgnoreCase))
            {
                if (_state.player_num == _state.currentTurnPlayer)
                {
                    _render.QueueSound(snd.ring);
                }
                return;
            }
            if (string.Equals(msg, "!sync", StringComparison.OrdinalIgnoreCase))
            {
                // The heckle shown is replaced with a notice before the resync runs, so every
                // client sees that a resync was asked for instead of the raw command.
                msg = "attempting to resync";
                // Full downsync-and-rebuild of the table.
                await TurnChangeProcessAsync();
            }
            if (msg.Length < 1)
                return;
            // A message without a sender name is never displayed.
            if (who_sent == "")
                return;
            // Stack rows so several heckles are on screen at once.
            using Font font = new("Segoe UI Emoji", 26f, FontStyle.Bold);
            string display = string.Join(Environment.NewLine, ChatWrapLines(who_sent + ": ", msg, font, _heckleMaxWidthPx));
            int slot = _nextHeckleSlot;
            // Heckle lanes 0 to 2 draw from bitmap_list slots 101 to 103. This slot is queued in
            // replacement_bitmaps so the renderer reloads that one texture.
            int mergedSlot = 101 + slot;
            Bitmap bmp = _render.create_string_bmp(display, font, textColor, Color.Transparent, false, Color.Black);
            _render.bitmap_list[mergedSlot] = bmp;
            _heckleHeights[slot] = bmp.Height;
            _render.heckle_GOs[slot].alpha = 1f;
            _render.heckle_GOs[slot].timer = HeckleDwellTicks;
            // The y position is reset to the bottom row so the new bitmap slides up from there.
            // HeckleStackRebuild sets the real ydest afterwards.
            _render.heckle_GOs[slot].ypos = HeckleBottomY; // reset; rebuild pass will place it correctly
            _render.replacement_bitmaps.Add(mergedSlot);
            _render.reload_graphics = true;
            HeckleStackRebuild(slot);
            // Round-robin over the three lanes, so a fourth message overwrites the oldest one.
            _nextHeckleSlot = (slot + 1) % HeckleSlots;
            // The sender hears the send chime; everyone else hears the receive chime.
            if (who_sent == _state.mydisplay_name)
                _render.QueueSound(snd.msgSend);
            else
                _render.QueueSound(snd.msgRecieve);
        }

        /// <summary>
        /// Lays the live heckle stack out anchored to the bottom row, newest at bottom and
        /// older above it. Heights are the rendered pixel heights of each retained bitmap.
        /// </summary>
        void HeckleStackRebuild(int newestSlot)
        {
            int cursorBottom = HeckleBottomY;
            int slot = newestSlot;
            for (int pass = 0; pass < HeckleSlots; pass++)
            {
                int h = _heckleHeights[slot];
                if (h > 0)
                {
                    int drawTop = cursorBottom - h;
                    // Any message that would rise above HeckleTopY is retired instead of drawn
                    // over other UI. For example, with 1078 as the bottom and heights of 100 and
                    // 110, the second message's top is 868, which is below the 875 limit, so it is
                    // dropped.
                    if (drawTop < HeckleTopY)
                    {
                        // no room — retire this slot
                        _render.heckle_GOs[slot].alpha = 0f;
                        _render.heckle_GOs[slot].timer = -1;
                        // A zero height marks the slot as empty, so later rebuilds skip it until
                        // it is reused.
                        _heckleHeights[slot] = 0;
                    }
                    else
                    {
                        _render.heckle_GOs[slot].ydest = drawTop;
                        cursorBottom = drawTop;
                    }
                }
                // Walks backwards through the ring of slots, wrapping 0 round to 2, so each pass
                // places the next older message above the newer ones.
                slot = (slot - 1 + HeckleSlots) % HeckleSlots; // next older slot
            }
        }

        // Greedy word-wrap on a throwaway Graphics context. A heckle that would wrap to more
        // lines than the stack allows is truncated on its last line.
        static List<string> ChatWrapLines(string prefix, string msg, Font font, float maxWidthPx)
        {
            List<string> lines = new();
            string remaining = msg;
            while (remaining.Length > 0)
            {
                // Only the first line carries the "name: " prefix. Continuation lines start bare
                // but are measured against the same width.
                string candidate = lines.Count == 0 ? prefix : "";
                // The last line allowed by HeckleMaxLinesPerMsg is cut short with an ellipsis
                // instead of wrapping further. With 3 lines, a long message ends as two full lines
                // plus one truncated line.
                if (lines.Count == HeckleMaxLinesPerMsg - 1)
                {
                    int fit = ChatLineFitLength(candidate, remaining, font, maxWidthPx);
                    lines.Add(candidate + (fit < remaining.Length
                        ? remaining.Substring(0, fit).TrimEnd() + "…"
                        : remaining));
                    break;
                }
                int chars = ChatLineFitLength(candidate, remaining, font, maxWidthPx);
                lines.Add(candidate + remaining.Substring(0, chars));
                // Leading spaces are trimmed so a wrapped line does not start with the space it
                // was broken at.
                remaining = remaining.Substring(chars).TrimStart(' ');
            }
            // An empty message still yields one line holding the sender prefix, so the caller
            // never joins an empty list.
            if (lines.Count == 0) lines.Add(prefix);
            return lines;
        }

        // Greedy fit for one line: break at the last space at or before the cut so a
        // word is never split, and take the raw cut when a single word overflows a line.
        static int ChatLineFitLength(string prefix, string msg, Font font, float maxWidthPx)
        {
            using Bitmap bmp = new(1, 1);
            using Graphics g = Graphics.FromImage(bmp);
            // This fast path covers the common case where the whole message fits and no
            // per-character measuring is needed.
            SizeF full = g.MeasureString(prefix + msg, font);
            if (full.Width <= maxWidthPx)
                return msg.Length;
            // Starts at one character, so even a line where nothing fits still takes a character
            // and the wrap loop in ChatWrapLines always shortens the remaining text.
            int chars = 1;
            for (int k = 2; k < msg.Length; k++)
            {
                SizeF w = g.MeasureString(prefix + msg.Substring(0, k), font);
                if (w.Width > maxWidthPx)
                    break;
                chars = k;
            }
            // Clamped to msg.Length - 1 so LastIndexOf is never handed a start index past the end
            // of the string.
            int limit = Math.Min(chars, msg.Length - 1);
            int space = limit >= 0 ? msg.LastIndexOf(' ', limit) : -1;
            // A space at index 0 or none at all means a single word is too wide. In that case the
            // raw character cut is used, so every line makes progress. For example, "aaaa
            // bbbbbbbb" cut at 9 breaks at the space at index 4.
            return space > 0 ? space : chars;
        }

        /// <summary>
        /// Location of the display name indicator.
        /// Takes the switch statement out of the function for clarity
        /// </summary>
        /// <param name="relative_player">relative player index from _PlayerIndexTransformMatrix</param>
        /// <returns>screen position for the player's name indicator</returns>
        (int, int) PlayerNameLocation(int relative_player)
        {
            int x = 0, y = 0;
            switch(relative_player)
            {
                case -1: x = 842; y = 821; break; // you
                case  0: x = 169; y = 224; break; // left
                case  1: x = 842; y =  33; break; // top
                case  2: x = 1591; y = 224; break; // right
            }
            return (x, y);
        }

        /// <summary>
        /// Screen position of a winner marker for a relative player.
        /// </summary>
        /// <param name="relative_player">relative player index from _PlayerIndexTransformMatrix</param>
        /// <returns>screen position for the winner marker</returns>
        (int, int) WinnerLocation(int relative_player)
        {
            int x = 0, y = 0;
            switch(relative_player)
            {
                case -1: x = 842; y = 821; break; // you
                case  0: x = 169; y = 224; break; // left
                case  1: x = 842; y =  80; break; // top
                case  2: x = 1591; y = 224; break; // right
            }
            return (x, y);
        }

        /// <summary>
        /// Answers a peck from the table: an explosion plays near the name of the player who clicked.
        /// </summary>
        /// <param name="who_is_pecking">player number of the clicking player</param>
        public void player_clicking(int who_is_pecking)
        {
            try
            {
                // pecking turns peck animations on at all. pecking2 widens them from the
                // current-turn seat only to every seat.
                if (!pecking) return;

                // without pecking2, only the player whose turn it is can peck
                if (!pecking2 && who_is_pecking != _state.currentTurnPlayer) return;
                // you never peck yourself into an animation
                if (_state.player_num == who_is_pecking) return;

                // The matrix is indexed by the clicking seat first and this client's seat second.
                // The result is 0, 1 or 2 for left, top or right, or -1 when the seat is the local
                // player. For example, seat 1 seen from seat 3 gives 2, which is the right-hand
                // name.
                int using_this_one = _PlayerIndexTransformMatrix[who_is_pecking, _state.player_num];
                // A -1 would index outside explosion_GOs and PlayerNameLocation, so the local seat
                // is dropped here as well as by the check above.
                if (using_this_one < 0) return;
                int x = 0, y = 0;

                (int, int) result = PlayerNameLocation(using_this_one);
                x = result.Item1;
                y = result.Item2;

                // The explosion is scattered randomly around the name: x by -75 to +74 and y by
                // -25 to +24.
                x = x + _rnd.Next(150) - 75;
                y = y + _rnd.Next(50) - 25;

                GO pick = _render.explosion_GOs[using_this_one];
                pick.xpos = x;
                pick.ypos = y;
                pick.AnimationStart();
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new ExceptionEventArgs(e, "player_clicking failed"));
            }
        }

        /// <summary>
        /// Crowns the winning team's two players at the end of the last round.
        /// </summary>
        void show_winners()
        {
            // Winners are shown only once the last round, round 3, has ended.
            if (_state.round_num != 3 || _state.mytable.state != GameStateHandAndFoot.RoundOver) return;

            // A tie in grand totals is shown as a Team1 win.
            bool team1_won = _state.mytable.Team1.Grand_total >= _state.mytable.Team2.Grand_total;
            int winner_team = team1_won ? 0 : 1;
            int loser_team = team1_won ? 2 : 3;
            int winner_grammed = _PlayerIndexTransformMatrix[winner_team, _state.player_num];
            int loser_grammed = _PlayerIndexTransformMatrix[loser_team, _state.player_num];
            (int, int) result = WinnerLocation(winner_grammed);
            GO win = _render.winner_GOs[0];
            win.xpos = result.Item1;
            win.ypos = result.Item2;
            win.AnimationStart();
            result = WinnerLocation(loser_grammed);
            GO lose = _render.winner_GOs[1];
            lose.xpos = result.Item1;
            lose.ypos = result.Item2;
            lose.AnimationStart();
        }

        void DancerAnimationStart()
        {
            // Every banana is hidden first so two celebration animations never play at once.
            Bananas((GO) => GO.AnimationHide());
            _render.dancer_GO?.AnimationShow().AnimationStart();
        }

        void MoonerAnimationStart()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.mooner_GO.AnimationShow().AnimationStart();
        }

        public void AnimationTestDancer()
        {
            DancerAnimationStart();
        }
        public void AnimationTestMooner()
        {
            MoonerAnimationStart();
        }
        public void AnimationTestIdle()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_GO.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleBubble()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_wave_GO.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleWave()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_wave_GO.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleCardDrop()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_CardDrop.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleGlasses()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_Glasses.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleHandAndFoot()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_HandAndFoot.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleShuffle()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_Shuffle.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleSleep()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_Sleep.AnimationShow().AnimationStart();
        }
        public void AnimationTestIdleStretch()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idle_Stretch.AnimationShow().AnimationStart();
        }
        /// <summary>
        /// Runs action over every banana GO on the list
        /// </summary>
        /// <param name="action">
        /// i.e.
        ///     - GO.AnimationShow().AnimationStart();
        ///     - GO.AnimationHide();
        ///     anything to the Sprite on your GO
        /// </param>
        public void Bananas(Action<GO> action)
        {
            _render.bananaDanceGOs.ForEach(action);
            foreach (var bananas in _render.idleGos)
            {
                // The idle set is only passed through when there is an action to run. The
                // bananaDanceGOs ForEach above is called without that check.
                if (action != null) 
                    action(bananas.AnimationResolved);
            }
        }
        /// <summary>
        /// Hides every banana animation, then resets the dancer if there is one.
        /// </summary>
        void BananaReset()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.dancer_GO?.AnimationReset();
        }
        /// <summary>
        /// Hides the bananas and starts the idle animation the idle set resolves to.
        /// </summary>
        void IdleRandomAnimationStart()
        {
            Bananas((GO) => GO.AnimationHide());
            _render.idleGos.AnimationResolved?.AnimationStart();
        }
        public void IdleAnimationTick()
        {
            var mooner = _render.mooner_GO;
            // When the mooner freezes on its last frame, it is held for 106 ticks and then the
            // bananas are reset. Nothing idle starts while it is held.
            if (mooner != null && mooner.AnimationIsVisible && mooner.sprite_paused)
            {
                if (++_moonerHoldTicks >= MoonerHoldTicks)
                {
                    _moonerHoldTicks = 0;
                    BananaReset();
                }
                return;
            }
            _moonerHoldTicks = 0;

            bool anyBananaAnimPlaying = _render.bananaDanceGOs.Any(GO => GO.AnimationIsPlaying);
            // No idle animation starts while a dance or idle animation is still playing, and the
            // idle counter does not advance during them.
            if (anyBananaAnimPlaying) return;

            bool anyIdleAnimPlaying = _render.idleGos.Any(AR => AR.AnimationResolved.AnimationIsPlaying);
            if (anyIdleAnimPlaying) return;

            var dancer = _render.dancer_GO;
            // A dancer that has faded to alpha 0 is reset so the next book can play it again.
            if (dancer != null && dancer.alpha == 0)
                BananaReset();

            _idleTickCounter++;
            if (_idleTickCounter >= _idleNextTrigger)
            {
                _idleTickCounter = 0;
                // The next idle animation fires after 800 to 2099 idle ticks.
                _idleNextTrigger = IdleMinimum + _rnd.Next(IdleRange);
                IdleRandomAnimationStart();
            }
        }
        /// <summary>
        /// Speech bubble for a player who left the table; that seat's name is marked as AI.
        /// </summary>
        public void elvis_left(string str)
        {
            Font font = new("Consolas", 26, FontStyle.Bold);
            // The speech bubble is cut from a fixed region of the sheet, doubled in size, and
            // given the name plus a fixed line of text. The result goes into bitmap slot 107.
            Bitmap bmp = _render.clip_bitmap(707, 497, 212, 56);
            bmp = _render.ScaleBitmap(bmp, 2, false);
            Bitmap white = _render.create_string_bmp(str, font, Color.FloralWhite, Color.Transparent, false, Color.Black);
            int x_center = (bmp.Width - white.Width) / 2;
            bmp = _render.MergeBitmaps(bmp, white, x_center, 20);
            white = _render.create_string_bmp("Has Left the table", font, Color.FloralWhite, Color.Transparent, false, Color.Black);
            bmp = _render.MergeBitmaps(bmp, white, 30, 50);
            _render.bitmap_list[(int)art_index.elvis_left] = bmp;
            _render.elvis_GO.alpha = 1f;
            _render.elvis_GO.scale = 2f;
            _render.elvis_GO.timer = 175;
            _render.elvis_GO.type = BehaviorType.heckle;
            int seat = -1;
            var t = _state.mytable;
            // Each seat's name is checked in turn, so if two seats share the departing name, the
            // last match wins.
            if (t.Team1.Player1.DisplayName == str) seat = 0;
            if (t.Team2.Player1.DisplayName == str) seat = 1;
            if (t.Team1.Player2.DisplayName == str) seat = 2;
            if (t.Team2.Player2.DisplayName == str) seat = 3;
            if (seat >= 0)
            {
                // Turns an absolute seat into one relative to this client, wrapping with +4 so the
                // value never goes negative. For example, seat 1 seen from player 3 gives (1 - 3 +
                // 4) % 4 = 2, so the name bitmap goes into slot 73.
                int relative = (seat - _state.player_num + 4) % 4;
                string name = ">> AI Jim <<";
                Font fontSam = new("Times New Roman", 24, FontStyle.Bold);
                Bitmap aiMarked;
                lock (_render._lock_bitmaps)
                {
                    aiMarked = _render.create_string_bmp(name, fontSam, Color.LightGreen, Color.Transparent, true, Color.Black);
                    // The name bitmaps sit in bitmap_list slots 71 to 74, one for each relative
                    // seat. The write happens under _lock_bitmaps so the renderer never reads a
                    // half-replaced slot.
                    _render.bitmap_list[(int)art_index.player1_name + relative] = aiMarked;
                    _render.replacement_bitmaps.Add((int)art_index.player1_name + relative);
                }
                fontSam.Dispose();
            }
            _render.replacement_bitmaps.Add((int)art_index.elvis_left);
            _render.reload_graphics = true;
            font.Dispose();
        }
        public async Task GameReady()
        {
            _logger.Info($"GameReady for player {_state.player_num}");
            // Every round and turn tracker is set back to -1 so the deal guard and turn_change
            // accept round 0 and the first turn of a new game.
            _lastDealtRoundNumber = -1;
            _state.lastPlayedHandNumber = -1;
            _state.round_num = -1;
            // Seat 0 is the dealer: only it runs the round setup.
            if (_state.player_num == 0)
            {
                _logger.Info("Telling game to deal cards!!");
                await button_redeal_Click();
            }
        }
        /// <summary>
        /// Rebuilds this client's table view from the server after a reconnect, using the
        /// existing DownsyncFullAsync + DownsyncDataApply methods.
        /// </summary>
        public async Task RejoinGameAsync()
        {
            try
            {
                _logger.Info($"RejoinGameAsync: start P{_state.player_num}");
                _state.pid = Factory.Resolve<IDemiGod>().UserId;
                await _server.DownsyncFullAsync();
                TableHandAndFoot table = _state.mytable;
                _logger.Info($"RejoinGameAsync: state={table.state} round={table.RoundNumber} hand#={table.HandNumber} deck={table.the_deck?.Count}");
                // Restore round/turn/end-turn tracking from the downsynced table.
                _state.round_num = table.RoundNumber;
                _state.currentTurnPlayer = table.Turn;
                // HandNumber points to the turn awaiting play, so HandNumber-1 is the last played turn.
                _state.lastPlayedHandNumber = table.HandNumber - 1;
                _state.UpdateRoundMinValue();
                // Rebuild this client's hand/foot display from the downsynced table.
                Player me = _state.player_num_to_player_table(_state.player_num);
                _logger.Info($"RejoinGameAsync: me.hand_cards={me.hand_cards?.Count ?? -1} me.foot_cards={me.foot_cards?.Count ?? -1} me.hand_count={me.hand_count} me.foot_count={me.foot_count}");
                Team counted_team = (_state.player_num == 0 || _state.player_num == 2)
                    ? table.Team1 : table.Team2;
                int meldCardTotal = 0;
                for (int i = 0; i < 12; i++)
                    meldCardTotal += counted_team.Team_melds[i]?.Count ?? 0;
                _logger.Info($"RejoinGameAsync: team melds total cards={meldCardTotal} discard={table.discard}");
                // When the table shows a game in play for this seat with nothing dealt,
                // deal the missed round from here.
                bool handEmpty = (me.hand_cards == null || me.hand_cards.Count == 0)
                                 && (me.foot_cards == null || me.foot_cards.Count == 0);
                if (handEmpty && table.state == GameStateHandAndFoot.Running)
                {
                    _logger.Warn($"RECOVERY: RejoinGameAsync P{_state.player_num} missed deal — drawing {26} cards");
                    var ddd = await _server.DealCardsAsync(26);
                    _logger.Info($"RejoinGameAsync: got {ddd.Item1.Count} cards, deck left={ddd.Item2}");
                    // A short draw returns without writing anything, so an empty hand is never
                    // upsynced over the server's copy.
                    if (ddd.Item1.Count < 26)
                    {
                        // Leave the hand untouched rather than upsync an empty hand; a later
                        // rejoin or downsync asks again.
                        _logger.Warn($"RECOVERY: RejoinGameAsync missed-deal draw returned only {ddd.Item1.Count}/{26} (deck left={ddd.Item2}) — leaving hand empty for retry");
                        return;
                    }
                    // The first 13 cards become the foot and the remaining 13 are sorted into the
                    // hand, the same split as a normal deal.
                    me.foot_cards = ddd.Item1.GetRange(0, 13);
                    ddd.Item1.RemoveRange(0, 13);
                    ddd.Item1.Sort();
                    me.hand_cards = new System.Collections.Generic.List<int>(ddd.Item1);
                    me.hand_count = me.hand_cards.Count;
                    me.foot_count = me.foot_cards.Count;
                    await _server.UpsyncCardsAsync();   // pushes the dealt cards to the server
                    _logger.Warn($"RECOVERY: RejoinGameAsync missed-deal cards persisted — hand={me.hand_count} foot={me.foot_count}");
                }
                // The player counts as in the foot only when both the foot list and the stored
                // foot count are empty.
                _state.isInFoot = (me.foot_cards == null || me.foot_cards.Count == 0) && me.foot_count == 0;
                _state.my_hand_go.Clear();
                _state.my_foot_go.Clear();
                _state.discard_go.Clear();
                _state.end_of_round_go.Clear();
                // Clear every meld pile (my team and opponent) before rebuilding.
                for (int i = 0; i < 12; i++)
                {
                    _state.melds_go[i].Clear();
                    _state.them_melds_go[i].Clear();
                }
                if (me.hand_cards != null)
                {
                    foreach (int c in me.hand_cards)
                    {
                        Card card = Card.From(c);
                        _render.add_to_hand_go(card, _state.my_hand_go);
                    }
                }
                if (me.foot_cards != null)
                {
                    foreach (int c in me.foot_cards)
                    {
                        Card card = Card.From(c);
                        _render.add_to_hand_go(card, _state.my_foot_go);
                    }
                }
                _render.set_my_hand_go_dest();
                // Rebuild the team melds and the discard visual from the downsynced table.
                Team my_team = (_state.player_num == 0 || _state.player_num == 2)
                    ? table.Team1 : table.Team2;
                for (int i = 0; i < 12; i++)
                {
                    if (my_team.Team_melds[i] == null) continue;
                    foreach (int c in my_team.Team_melds[i])
                    {
                        Card cc = Card.From(c);
                        GO go = new()
                        {
                            card = cc,
                            image_index = _render.get_image_index(cc),
                            scale = 1.0f,
                            type = BehaviorType.dynamic,
                        };
                        _state.melds_go[i].Add(go);
                    }
                    _render.MeldCardsPosition(i, true, _state.melds_go, false);
                }
                Team opp_team = (_state.player_num == 0 || _state.player_num == 2)
                    ? table.Team2 : table.Team1;
                for (int i = 0; i < 12; i++)
                {
                    if (opp_team.Team_melds[i] == null) continue;
                    foreach (int c in opp_team.Team_melds[i])
                    {
                        Card cc = Card.From(c);
                        GO go = new()
                        {
                            card = cc,
                            image_index = _render.get_image_index(cc),
                            xpos = 330,
                            ypos = 200,
                            scale = 1.0f,
                            type = BehaviorType.dynamic,
                        };
                        _state.them_melds_go[i].Add(go);
                    }
                    _render.MeldCardsPosition(i, true, _state.them_melds_go, true);
                }
                DiscardPileRebuild(table.discard_pile);
                _render.BookIndicatorsUpdate();
                // Show each seat's foot pile only while it still holds cards.
                for (int i = 0; i < 4; i++)
                {
                    Player seat = _state.player_num_to_player_table(i);
                    // A seat whose foot has been picked up has its foot pile hidden.
                    float foot_alpha = (seat.foot_cards != null && seat.foot_cards.Count > 0)
                        ? 1f : 0f;
                    // Foot icons are held in relative seat order, as update_player_card_counts reads them.
                    _render.foot_GOs[(i - _state.player_num + 4) % 4].alpha = foot_alpha;
                }
                _state.StampPlayerCounts();
                _state.total_all_points();
                _render.TurnIndicatorUpdate();
                _render.display_round();
                _render.update_deck_count();
                _render.update_player_card_counts();
                _render.set_player_names();
                // A table rejoined at round_end still needs its scores shown.
                if (table.state == GameStateHandAndFoot.RoundOver)
                {
                    _state.FireScoreChanged();
                }
                // Tell peers to refresh their view of me.
                await _server.PlayerRejoinAsync();
                // If this client's seat holds the turn for an unfinished round, run the normal
                // opening draw so the game resumes.
                if (_state.currentTurnPlayer == _state.player_num
                    && table.state == GameStateHandAndFoot.Running
                    && _state.my_hand_go.Count > 0)
                {
                    _logger.Info("RejoinGameAsync: checking the persisted turn draw before resuming");
                    await Task.Delay(500);
                    await TurnDrawStart();
                }
                _logger.Info($"RejoinGameAsync: complete — hand={_state.my_hand_go.Count} foot={_state.my_foot_go.Count} round={_state.round_num} turn={_state.currentTurnPlayer}");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception in RejoinGameAsync");
                Error?.Invoke(this, new ExceptionEventArgs(e, "Exception rejoining game"));
            }
        }
    }
}
