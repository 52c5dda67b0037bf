/*
 * Keeps the card table's screen objects (GO) and the bitmap list that their image_index values
 * point into, builds both, and steps every GO each frame. art_list_load_into_bitmap cuts card
 * faces, UI pieces, rendered text and sprite frames into bitmap_list in a fixed order. GOsLoad
 * then creates the GOs that refer to those slots, so the load must come first. update_go_list runs
 * each GO through MovementBehaviorApply, which moves, fades, scales or animates it according to
 * its BehaviorType. Methods that redraw a bitmap replace the slot under _lock_bitmaps, append its
 * index to replacement_bitmaps and set reload_graphics. Reset disposes the bitmaps and clears
 * every list and handle so the load sequence can run again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Models;

namespace hfLogic.V2
{
    /// <summary>
    /// Reads and writes GameStateManager for hands, melds, the discard pile and table data, and
    /// owns the drawable GOs and bitmaps listed below. The single GO fields are handles into those
    /// lists; GOsLoad assigns them and Reset nulls them.
    /// </summary>
    public class RenderingManager
    {
        /// <summary>
        /// The shared game state. For example, set_my_hand_go_dest lays out _state.my_hand_go, and
        /// update_player_card_counts writes the local hand and foot sizes back into the player's
        /// table entry.
        /// </summary>
        private readonly GameStateManager _state;

        /// <summary>
        /// Pixel anchors on the table. New hand cards start on the draw pile at (DrawXpos,
        /// DrawYpos) in add_to_hand_go. HandXpos and HandYpos place the local hand in
        /// set_my_hand_go_dest, and MeldXpos and MeldYpos offset every meld column in
        /// MeldCardsPosition.
        /// </summary>
        public const int DrawXpos = 78;
        public const int DrawYpos = 579;
        public const int DiscardXpos = 208;
        public const int DiscardYpos = 579;
        public const int HandXpos = 110;
        public const int HandYpos = 750;
        public const int MeldXpos = 278;
        public const int MeldYpos = 397;

        /// <summary>
        /// Per-tick scale step for piles pulsed by PileChoicePulse. The scale behavior swings
        /// between 0.85 and 1.0, so at 0.005 each half swing takes about (1.0 - 0.85) / 0.005 = 30
        /// ticks.
        /// </summary>
        private const float PileChoicePulseSpeed = 0.005f;

        /// <summary>
        /// Dancing and mooning animations that GOsLoad creates through load_safe. If a sheet fails
        /// to load, these hold load_safe's hidden placeholder instead.
        /// </summary>
        public GO dancer_GO { get; set; }
        public GO mooner_GO { get; set; }
        /// <summary>
        /// Built at the end of GOsLoad from dancer_GO and mooner_GO. It stays null before that,
        /// which is why GOsReset clears it with a null-conditional call.
        /// </summary>
        public List<GO> bananaDanceGOs { get; set; }

        /// <summary>
        /// Built at the end of GOsLoad from the nine idle animation GOs plus banana_scoreGos.
        /// GOsReset calls AnimationClear on it when it exists.
        /// </summary>
        public AnimResolverRandom idleGos { get; set; }
        /// <summary>
        /// Pairs banana_score_excitedGO with banana_score_disgustGO. GOsLoad assigns the static
        /// AnimResolverWinLose.IsWinning delegate just before constructing it.
        /// </summary>
        public AnimResolverWinLose banana_scoreGos { get; set; }

        /// <summary>
        /// The idle animations are created paused with one loop, not persistent and not holding the
        /// last frame. After one play the spriteAnim behavior hides them, and their completion
        /// callback calls AnimationHide.
        /// </summary>
        public GO idle_GO { get; set; }
        public GO idle_bubble_GO { get; set; }
        public GO idle_wave_GO { get; set; }
        public GO idle_Stretch { get; set; }
        public GO idle_Sleep { get; set; }
        public GO idle_Shuffle { get; set; }
        public GO idle_HandAndFoot { get; set; }
        public GO idle_CardDrop { get; set; }
        public GO idle_Glasses { get; set; }
        public GO banana_score_disgustGO { get; set; }
        public GO banana_score_excitedGO { get; set; }

        /// <summary>
        /// Raised by every method that replaces or adds a bitmap_list slot, always alongside an
        /// entry in replacement_bitmaps. Within this class, only Reset lowers it.
        /// </summary>
        public bool reload_graphics { get; set; }
        public GO scoreboard_GO { get; set; }
        public GO scoreSummary_GO { get; set; }
        public GO rules_GO { get; set; }
        /// <summary>
        /// Open or closed state of the two slide-in panels. toggle_rules and toggle_scoreboard flip
        /// these values and choose the panel's xdest from them.
        /// </summary>
        private bool rules_shown { get; set; }
        private bool score_shown { get; set; }
        /// <summary>
        /// Pulsing marker that TurnIndicatorUpdate moves under the current player's name; clicking
        /// it runs select_all_hand.
        /// </summary>
        public GO indicator_GO { get; set; }
        /// <summary>
        /// The clickable card back on the draw pile. PileChoicePulse switches it to the scale
        /// behavior while a pile choice is offered.
        /// </summary>
        public GO shoe_GO { get; set; }
        /// <summary>
        /// Connection icon whose alpha update_signal_r_status sets directly.
        /// </summary>
        public GO connection_GO { get; set; }
        /// <summary>
        /// Round arrow, which display_round moves sideways.
        /// </summary>
        public GO round_GO { get; set; }
        public GO elvis_GO { get; set; }
        /// <summary>
        /// Ring flash with the flash behavior. It stays hidden and unchanged while its timer is 0.
        /// </summary>
        public GO flash_GO { get; set; }
        public GO obtenexLogo_GO { get; set; }
        /// <summary>
        /// Credits panel. credits_clicked opens and closes it, and the credit behavior grows it,
        /// shrinks it and finally hides it.
        /// </summary>
        public GO credits_GO { get; set; }

        /// <summary>
        /// Main draw list. GOsLoad and its helpers fill it with the table, piles, names, icons and
        /// most animations; GOsReset empties it.
        /// </summary>
        public List<GO> background_go { get; } = new List<GO>();
        public List<GO> mouse_goes { get; } = new List<GO>();
        /// <summary>
        /// Panels, the ring flash, the winner animations and the credits, which GOsLoad keeps in
        /// their own list rather than in background_go.
        /// </summary>
        public List<GO> top_most_go { get; } = new List<GO>();
        /// <summary>
        /// Three explosion sprite GOs and two winner sprite GOs. GOsLoad clears both lists and
        /// refills them.
        /// </summary>
        public List<GO> explosion_GOs { get; set; } = new List<GO>();
        public List<GO> winner_GOs { get; set; } = new List<GO>();

        // Lock object for bitmap_list to prevent race conditions during card swapping
        public System.Collections.Generic.List<System.Drawing.Bitmap> bitmap_list { get; } = new System.Collections.Generic.List<System.Drawing.Bitmap>();
        /// <summary>
        /// Slots of bitmap_list that were replaced or appended. Every writer appends without
        /// checking, so one index can appear more than once, for example when the deck count is
        /// redrawn twice.
        /// </summary>
        public System.Collections.Generic.List<int> replacement_bitmaps { get; } = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Guards bitmap_list and replacement_bitmaps while slots are disposed and swapped.
        /// art_list_load_into_bitmap appends its bitmaps before taking the lock, and holds it only
        /// to queue every index at the end.
        /// </summary>
        public object _lock_bitmaps { get; } = new object();
        /// <summary>
        /// Sounds waiting to be played. QueueSound adds to it and Reset clears it, each under
        /// _lock_sound_que.
        /// </summary>
        public List<snd> sound_que { get; } = new List<snd>();
        public object _lock_sound_que { get; } = new object();
        /// <summary>
        /// 0x807 is 2055 and 0xee is 238, the same values Reset restores. While a scoreboard-type
        /// panel moves, MovementBehaviorApply overwrites scoreboard_xpos each tick with that
        /// panel's xpos minus 225.
        /// </summary>
        public int scoreboard_xpos { get; set; } = 0x807;
        public int scoreboard_ypos { get; set; } = 0xee;
        /// <summary>
        /// 0x82c is 2092, the resting xdest GOsLoad gives the rules and scoreboard panels. The
        /// toggles slide the panels to 2092 - 365 = 1727 and back.
        /// </summary>
        public int scoreboard_retracted { get; } = 0x82c;
        /// <summary>
        /// -1 until art_list_load_into_bitmap appends the transparent 190x42 summary canvas.
        /// update_score_summary_bmp does nothing while the value is negative, and GOsLoad uses it
        /// as an image index.
        /// </summary>
        public int scoreSummaryBitmapIndex { get; private set; } = -1;
        /// <summary>
        /// -1 until art_list_load_into_bitmap appends the 378x135 badge bitmap; GOsLoad then passes
        /// it to create_go as an image index.
        /// </summary>
        public int dalroVelBadgeBitmapIndex { get; private set; } = -1;
        public System.Drawing.Point[] meld_points { get; } = new Point[12];
        public List<GO> playerName_GOs { get; } = new List<GO>();
        /// <summary>
        /// Count-overlay slot for each relative seat, where 0 is the local player.
        /// update_player_card_count picks one with (seat - player_num + 4) % 4. GOsLoad shows slots
        /// 82, 84 and 86 at the other three seats. Under the load order of
        /// art_list_load_into_bitmap, these slots fall among the blank plates 80 to 88.
        /// </summary>
        public List<int> playerHandCountBitmapIndices { get; } = new List<int> { 80, 82, 84, 86 };
        /// <summary>
        /// Count overlays of the three other seats; ValidateBackgroundHandleLists requires exactly
        /// three.
        /// </summary>
        public List<GO> otherPlayerHandCount_GOs { get; } = new List<GO>();
        /// <summary>
        /// Foot piles per relative seat. update_player_card_counts hides a seat's icon when that
        /// player has no foot left, and it needs all four entries.
        /// </summary>
        public List<GO> foot_GOs { get; } = new List<GO>();
        /// <summary>
        /// The three heckle texts, which GOsLoad creates hidden.
        /// </summary>
        public List<GO> heckle_GOs { get; } = new List<GO>();
        /// <summary>
        /// One icon or dot per meld slot 1 to 11 for each side, indexed by slot - 1 in
        /// BookIconsUpdate. ValidateBackgroundHandleLists requires 11 entries in each of the six
        /// lists.
        /// </summary>
        public List<GO> cleanIcon_GOs { get; } = new List<GO>();
        public List<GO> dirtyIcon_GOs { get; } = new List<GO>();
        public List<GO> dirtyDot_GOs { get; } = new List<GO>();
        public List<GO> cleanIcon_them_GOs { get; } = new List<GO>();
        public List<GO> dirtyIcon_them_GOs { get; } = new List<GO>();
        public List<GO> dirtyDot_them_GOs { get; } = new List<GO>();
        /// <summary>
        /// One "name: message" entry for each load_safe factory that threw; GOsReset clears it.
        /// </summary>
        public List<string> LoadFailures { get; } = new List<string>();
        /// <summary>
        /// Click handlers in GOsLoad invoke these through null-conditional calls, so clicks on the
        /// gear, undo and draw pile do nothing until these are set. Reset nulls all three.
        /// </summary>
        public Action OnGearClicked { get; set; }
        public Action OnUndoClicked { get; set; }
        public Func<Task> OnDrawFromShoe { get; set; }

        /// <summary>
        /// Style numbers of the loaded fronts and back. The value -1 makes the next
        /// change_cardfronts or change_cardback call reload, even for style 0.
        /// </summary>
        private int active_cfront = -1;
        private int active_cback = -1;
        public int card_back_style { get; set; } = 0;

        /// <summary>
        /// Target DPI for ScaleBitmap, which shrinks art by 96 / dpi. At the default of 125, a
        /// 100-pixel-wide bitmap becomes (int)(100 * 0.768) = 76 pixels.
        /// </summary>
        public float dpi { get; set; } = 125f;
        
        /// <summary>
        /// Last known draw pile size. update_deck_count keeps this value when the table or deck is
        /// null, so -1 is drawn until a real count arrives.
        /// </summary>
        public int deck_left { get; set; } = -1;
        private readonly ILogger<RenderingManager> _logger;
        /// <summary>
        /// Shared by every update_card_count render; Reset disposes it and creates a fresh one.
        /// </summary>
        private Font _cardCountFont = new Font("Times New Roman", 22, FontStyle.Regular);
        /// <summary>
        /// GOs currently pulsing for a pile choice, each paired with the BehaviorType it had
        /// before, so that PileChoicePulse(false) can put it back.
        /// </summary>
        private readonly List<(GO card, BehaviorType original)> pileChoiceGOs = new();
        /// <summary>
        /// Only stores the state and creates a logger. No bitmaps or GOs exist until
        /// art_list_load_into_bitmap and GOsLoad run.
        /// </summary>
        public RenderingManager(GameStateManager state, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<RenderingManager>();
            _state = state;
        }

        /// <summary>
        /// Returns the manager to its constructed state so the bitmap load and GOsLoad can run
        /// again. art_list_load_into_bitmap returns early whenever bitmap_list already has entries,
        /// so emptying the list here is what allows a reload.
        /// </summary>
        public void Reset()
        {
            lock (_lock_bitmaps)
            {
                // Slots may be null, hence the null-conditional Dispose before the list is
                // cleared.
                foreach (var g in bitmap_list)
                    g?.Dispose();
                bitmap_list.Clear();
            }
            replacement_bitmaps.Clear();
            // The count font is rebuilt rather than left disposed, so the next update_card_count
            // call has a live font.
            _cardCountFont?.Dispose();
            _cardCountFont = new Font("Times New Roman", 22, FontStyle.Regular);

            // GOsReset only empties the GO lists and the idle resolver; the single handle fields
            // below are nulled here.
            GOsReset();

            lock (_lock_sound_que)
            {
                sound_que.Clear();
            }

            dancer_GO = null;
            mooner_GO = null;
            idle_GO = null;
            idle_bubble_GO = null;
            idle_wave_GO = null;
            idle_Stretch = null;
            idle_Sleep = null;
            idle_Shuffle = null;
            idle_HandAndFoot = null;
            idle_CardDrop = null;
            idle_Glasses = null;
            scoreboard_GO = null;
            scoreSummary_GO = null;
            rules_GO = null;
            indicator_GO = null;
            shoe_GO = null;
            pileChoiceGOs.Clear();
            connection_GO = null;
            round_GO = null;
            elvis_GO = null;
            flash_GO = null;

            // The -1 style markers force the next card front and back changes to reload after a
            // reset.
            active_cfront = -1;
            active_cback = -1;
            rules_shown = false;
            score_shown = false;
            reload_graphics = false;
            card_back_style = 0;
            deck_left = -1;
            scoreboard_xpos = 2055;
            scoreboard_ypos = 238;
            scoreSummaryBitmapIndex = -1;
            dalroVelBadgeBitmapIndex = -1;
            dpi = 125f;
            OnGearClicked = null;
            OnUndoClicked = null;
            OnDrawFromShoe = null;
        }

        /// <summary>
        /// Forwards to the int overload, using the enum value as the bitmap_list slot. art_index
        /// values must therefore line up with the order in which art_list_load_into_bitmap appends
        /// bitmaps.
        /// </summary>
        public GO create_go(art_index image_index, int xpos, int ypos, int xdest, int ydest, int xspeed, int yspeed = 0, float scale = 1, float angle = 0, float angle_speed = 0, BehaviorType type = BehaviorType.normal)
        {
            return create_go((int)image_index, xpos, ypos, xdest, ydest, xspeed, yspeed, scale, angle, angle_speed, type);
        }
        /// <summary>
        /// Builds a GO but adds it to no list; each caller picks the list that draws and updates
        /// it. bonus_effect and timer start at 0.
        /// </summary>
        public GO create_go(int image_index, int xpos, int ypos, int xdest, int ydest, int xspeed, int yspeed = 0, float scale = 1, float angle = 0, float angle_speed = 0, BehaviorType type = BehaviorType.normal)
        {
            var go = new GO
            {
                image_index = image_index,
                xpos = xpos,
                ypos = ypos,
                xdest = xdest,
                ydest = ydest,
                xspeed = xspeed,
                yspeed = yspeed,
                scale = scale,
                angle = angle,
                angle_speed = angle_speed,
                type = type,
                bonus_effect = 0,
                timer = 0,
            };
            return go;
        }


        /// <summary>
        /// Maps a card to a slot in the first block of the bitmap list, 13 slots per suit: (rank -
        /// 1) + suit * 13, with Ace forced to offset 0 of its suit. For example, a card with suit
        /// value 2 and rank value 5 gives 4 + 26 = 30. Every joker shares slot 57.
        /// </summary>
        public int get_image_index(Card card)
        {
            if (card.Rank == Rank.Joker) return 57;
            if (card.Rank == Rank.Ace) return (int)card.Suit * 13;
            return ((int)card.Rank - 1) + (int)card.Suit * 13;

        }

        /// <summary>
        /// Appends a dynamic GO for the card that starts and rests on the draw pile at scale 0.85,
        /// and returns its index in go_list. A later layout call such as set_my_hand_go_dest gives
        /// it a real destination, and the dynamic behavior then eases it there.
        /// </summary>
        public int add_to_hand_go(Card card, List<GO> go_list)
        {
            var image_index = get_image_index(card);
            var go = new GO
            {
                image_index = image_index,
                xpos = DrawXpos,
                ypos = DrawYpos,
                xdest = DrawXpos,
                ydest = DrawYpos,
                card = card,
                scale = 0.85f,
                angle = 0,
                angle_speed = 0,
                xspeed = 0,
                yspeed = 0,
                type = BehaviorType.dynamic
            };
            go_list.Add(go);
            return (go_list.Count - 1);
        }


        /// <summary>
        /// Moves up to num card ids from the front of somecards.Item1 into hand_go. Item1 is a list
        /// reference, so the caller's list loses each dealt id. With too few ids, the method logs a
        /// warning and deals what there is. With delay set, a 15 ms pause between cards staggers
        /// the deal. Points are totalled once, after the last card.
        /// </summary>
        public async Task DeckDealToHand(List<GO> hand_go, (List<int>, int) somecards,int num = 13, bool delay = false, bool bigones = false)
        {
            var dealCount = Math.Min(num, somecards.Item1.Count);
            if (dealCount < num)
                _logger.Warn($"DeckDealToHand: asked for {num} but only {somecards.Item1.Count} available — dealing {dealCount}.");
            for (var x = 0; x < dealCount; x++)
            {
                // Takes the front id and removes it, so the next pass reads the following id.
                var c = Card.From(somecards.Item1[0]);
                somecards.Item1.RemoveAt(0);
                add_to_hand_go(c, hand_go);
                // bigones tags the last GO of _state.my_hand_go, which is the card just added when
                // hand_go is the local hand. just_dealt with a bonus of 0.2 shows the card larger
                // until the behavior settles it after 350 ticks.
                if (bigones)
                {
                    _state.my_hand_go[_state.my_hand_go.Count - 1].type = BehaviorType.just_dealt;
                    _state.my_hand_go[_state.my_hand_go.Count - 1].bonus_effect = 0.2f;
                }
                await Task.Delay(delay == true ? 15 : 0);
            }
            _state.total_all_points();
        }


        /// <summary>
        /// Lays out the local hand by size. Up to 20 cards go in one row at y 800, 88 px apart, at
        /// scale 1.1. From 21 to 52 cards, two rows of 26, 68 px apart, at scale 0.85. Beyond that,
        /// three rows of 35, 50 px apart, at scale 0.6 with half the bonus. Only destinations and
        /// scale change; the cards' movement behavior carries them there.
        /// </summary>
        public void set_my_hand_go_dest()
        {
            var count = _state.my_hand_go.Count;
            if (count <= 20)
            {
                for (var x = 0; x < count; x++)
                {
                    _state.my_hand_go[x].scale = 1.1f + _state.my_hand_go[x].bonus_effect;
                    _state.my_hand_go[x].ydest = 800;
                    // Card 0 lands at 110 + 12 = 122, and card 5 at 110 + 440 + 12 = 562.
                    _state.my_hand_go[x].xdest = HandXpos + (88) * x + 12;
                }
            }
            else if (count <= 52)
            {
                for (var x = 0; x < count; x++)
                {
                    _state.my_hand_go[x].scale = 0.85f + _state.my_hand_go[x].bonus_effect;
                    _state.my_hand_go[x].ydest = HandYpos;
                    _state.my_hand_go[x].xdest = HandXpos + (68) * x;
                    // Cards 26 and later wrap to a second row 110 px lower; card 30 gets x = 110 +
                    // 4 * 68 = 382.
                    if (x >= 26)
                    {
                        _state.my_hand_go[x].ydest = HandYpos + 110;
                        _state.my_hand_go[x].xdest = HandXpos + (x - 26) * 68;
                    }
                }
            }
            else
            {
                for (var x = 0; x < count; x++)
                {
                    _state.my_hand_go[x].scale = 0.6f + (_state.my_hand_go[x].bonus_effect / 2.0f);
                    _state.my_hand_go[x].ydest = HandYpos - 20;
                    _state.my_hand_go[x].xdest = HandXpos + (50) * x;
                    // Rows are tested from the highest down. Card 75 goes to the third row at x =
                    // 110 + 5 * 50 = 360, y = 880. Card 40 goes to the second row at y = 805. The
                    // first row sits at y = 730.
                    if (x >= 70)
                    {
                        _state.my_hand_go[x].ydest = HandYpos + 130;
                        _state.my_hand_go[x].xdest = HandXpos + (x - 70) * 50;
                    }
                    else if (x >= 35)
                    {
                        _state.my_hand_go[x].ydest = HandYpos + 55;
                        _state.my_hand_go[x].xdest = HandXpos + (x - 35) * 50;
                    }
                }
            }
        }

        /// <summary>
        /// Stacks meld meld_index of _state.melds_go into a column at x = 278 + 46 + 100 *
        /// meld_index. Each card sits lower than the previous one: 18 px for the first seven cards,
        /// then 8 px for the next three. From the tenth card on the offset stays at 150, so later
        /// cards pile onto one spot. Example: meld 2, card 0 goes to (524, 461). Alpha, scale (0.8)
        /// and selection are reset too.
        /// </summary>
        public void MeldCardsPosition(int meld_index)
        {
            var himag = 0;
            for (var i = 0; i < _state.melds_go[meld_index].Count; i++)
            {
                _state.melds_go[meld_index][i].xdest = MeldXpos + 46 + (meld_index * 100);
                if (i < 7) himag = himag + 18;
                else if (i < 10) himag = himag + 8;
                _state.melds_go[meld_index][i].ydest = MeldYpos + 46 + himag;
                _state.melds_go[meld_index][i].alpha = 1; 
                _state.melds_go[meld_index][i].scale = 0.8f;
                _state.melds_go[meld_index][i].selected = false;



            }
        }


        /// <summary>
        /// Same column stacking for any meld array, but xpos and ypos are set as well, so the cards
        /// jump straight to their spots instead of gliding. When them is true the offset starts at
        /// -275, lifting the whole column 275 px. Card 0 of meld 0 then lands at y = 397 + 46 - 275
        /// + 18 = 186.
        /// </summary>
        public void MeldCardsPosition(int meld_index, bool mode, List<GO>[] thelist , bool them)
        {
            var himag = 0;
            if (them == true) himag = -275;
            for (var i = 0; i < thelist[meld_index].Count; i++)
            {
                thelist[meld_index][i].xdest = MeldXpos + 46 + (meld_index * 100);
                thelist[meld_index][i].xpos = MeldXpos + 46 + (meld_index * 100);
                if (i < 7) himag = himag + 18;
                else if (i < 10) himag = himag + 8;
                thelist[meld_index][i].ydest = MeldYpos + 46 + himag;
                thelist[meld_index][i].ypos = MeldYpos + 46 + himag;
                thelist[meld_index][i].alpha = 1; 
                thelist[meld_index][i].scale = 0.8f;
                thelist[meld_index][i].selected = false;
            }
        }

        /// <summary>
        /// Advances every GO in go_list by one tick. The list is copied first, so GOs can be added
        /// to or removed from the source while the copy is processed. If taking the copy throws,
        /// that list is skipped for this tick.
        /// </summary>
        public void update_go_list(IEnumerable<GO> go_list)
        {
            GO[] list;
            try
            {
                list = go_list.ToArray();
            }
            catch
            {
                return;
            }

            // Null entries are allowed; MovementBehaviorApply ignores them.
            foreach (var go in list)
            {
                update_a_go(go);
            }
        }

        public void update_a_go(GO go) => MovementBehaviorApply(go);

        /// <summary>
        /// Sets speeds for easing: a tenth of the remaining distance, with integer division, so
        /// movement slows near the target. Positive speeds are capped at 50 on x and 25 on y;
        /// negative speeds are not capped. When the tenth rounds to 0, the speed becomes ±1 so the
        /// last pixels are still covered. Example: xpos 0 and xdest 300 give 30; at xpos 295 the
        /// tenth is 0, so the speed becomes 1.
        /// </summary>
        private void DynamicSpeedCalculate(GO go)
        {
            go.xspeed = -(go.xpos - go.xdest) / 10;
            if (go.xspeed > 50) go.xspeed = 50;
            go.yspeed = -(go.ypos - go.ydest) / 10;
            if (go.yspeed > 25) go.yspeed = 25;

            if (go.xspeed == 0)
            {
                if (go.xpos < go.xdest)
                    go.xspeed = 1;
                if (go.xpos > go.xdest)
                    go.xspeed = -1;
            }
            if (go.yspeed == 0)
            {
                if (go.ypos < go.ydest)
                    go.yspeed = 1;
                if (go.ypos > go.ydest)
                    go.yspeed = -1;
            }
            // A GO already at or past its x target is snapped there and stopped. On y only the
            // position is clamped, and LinearMovementApply handles the rest.
            if (go.xspeed > 0 && go.xpos >= go.xdest)
            {
                go.xpos = go.xdest;
                go.xspeed = 0;
            }
            if (go.xspeed < 0 && go.xpos <= go.xdest)
            {
                go.xpos = go.xdest;
                go.xspeed = 0;
            }
            if (go.yspeed > 0 && go.ypos > go.ydest) go.ypos = go.ydest;
            if (go.yspeed < 0 && go.ypos < go.ydest) go.ypos = go.ydest;

        }
        /// <summary>
        /// Moves a GO one step by the size of its speeds, first pointing each speed toward the
        /// destination, then clamping so it never overshoots. Example: xpos 100, xdest 90 and
        /// xspeed 15 give a speed of -15 and xpos 85, which is clamped to 90. A speed of 0 on an
        /// axis leaves that axis where it is.
        /// </summary>
        private void LinearMovementApply(GO go, bool rotateme = true)
        {
            if (go.xpos > go.xdest)
                go.xspeed = -Math.Abs(go.xspeed);
            else
                go.xspeed = Math.Abs(go.xspeed);
            if (go.ypos > go.ydest)
                go.yspeed = -Math.Abs(go.yspeed);
            else
                go.yspeed = Math.Abs(go.yspeed);

            go.xpos += go.xspeed;
            go.ypos += go.yspeed;

            if (go.xspeed > 0 && go.xpos > go.xdest)
                go.xpos = go.xdest;

            if (go.xspeed < 0 && go.xpos < go.xdest)
                go.xpos = go.xdest;

            if (go.yspeed > 0 && go.ypos > go.ydest) go.ypos = go.ydest;
            if (go.yspeed < 0 && go.ypos < go.ydest) go.ypos = go.ydest;

            // Angles above 360 drop by 360 and angles below -360 are folded back, so 365 becomes 5
            // and -370 becomes -10.
            if (rotateme == true)
            {
                var tt = go.angle + go.angle_speed;
                if (tt > 360) tt -= 360;
                if (tt < -360) tt = 360 + tt;
                go.angle = tt;
            }
        }

        /// <summary>
        /// Per-tick step chosen by go.type. noAction, mouse and any other type not listed fall to
        /// default and are left unchanged.
        /// </summary>
        private void MovementBehaviorApply(GO go)
        {
            if (go == null) return;
            switch (go.type)
            {
                // Shrinks by 0.05 per tick and hides the GO once scale reaches 0 or less; from 0.8
                // that takes roughly 16 ticks.
                case BehaviorType.scale_out:
                    if (go.scale > 0)
                    {
                        go.scale -= 0.05f;
                    }
                    else 
                    {
                        go.alpha = 0;
                        go.scale = 0;
                    }
                    break;
                case BehaviorType.normal:
                    LinearMovementApply(go, true);
                    break;
                // Reverses the x target at the 0 and 1160 edges and the y target at 300. The early
                // return while ypos is above 0 means ydest only switches back to 300 after the GO
                // reaches y 0 or less.
                case BehaviorType.bounce:
                    LinearMovementApply(go, true);
                    if (go.xpos >= 1160)
                        go.xdest = 0;
                    if (go.xpos <= 0)
                        go.xdest = 1160;
                    if (go.ypos >= 300)
                        go.ydest = 0;
                    if (go.ypos > 0)
                        return;
                    go.ydest = 300;
                    break;
                // Reverses angle_speed when the angle reaches 15. The early return means the
                // reversal at the lower end only happens at -15 or below.
                case BehaviorType.wobble:
                    LinearMovementApply(go, true);
                    if (go.angle >= 15)
                        go.angle_speed = -go.angle_speed;
                    if (go.angle > -15)
                        return;
                    go.angle_speed = -go.angle_speed;
                    break;
                // Counts timer down to 0 and blinks. Alpha drops to 0 whenever timer is a multiple
                // of 10 and returns to 1 when it is 5 past one, giving 5 ticks on and 5 off.
                // Starting at 30, alpha becomes 1 at 25, 0 at 20, 1 at 15, and so on.
                case BehaviorType.flash:
                    if (go.timer == 0) return;
                    go.timer--;
                    if ((go.timer % 10) == 0) go.alpha = 0.0f;
                    if (((go.timer + 5) % 10) == 0)  go.alpha = 1.0f;
                    break;
                // Counts up while easing like dynamic. At 350 ticks the bonus is dropped, scale
                // snaps back to the layout size by thresholds, and the GO becomes dynamic. For
                // example, 0.85 + 0.2 = 1.05 is above 1.04, so it returns to 0.85; 1.1 + 0.2 = 1.3
                // returns to 1.1; and 0.6 + 0.1 returns to 0.6.
                case BehaviorType.just_dealt:
                    go.timer++;
                    if (go.timer >= 350)
                    {
                        go.bonus_effect = 0;
                        if (go.scale > 1.29) go.scale = 1.1f;
                        else if (go.scale > 1.04) go.scale = 0.85f;
                        else go.scale = 0.6f;
                        go.type = BehaviorType.dynamic;
                    }
                    DynamicSpeedCalculate(go);
                    LinearMovementApply(go, true);
                    break;
                case BehaviorType.dynamic:
                    DynamicSpeedCalculate(go);
                    LinearMovementApply(go, true);
                    break;
                // Moves toward its destination while timer counts down. On the tick timer reads 0
                // the GO is hidden, and timer keeps decreasing into negative values, so the hide
                // happens only once per run.
                case BehaviorType.heckle:
                    LinearMovementApply(go, true);
                    if (go.timer == 0)
                    {
                        go.alpha = 0;
                        go.timer--;
                    }
                    else go.timer--;
                    break;
                // Advances one frame every sprite_ticks_per_frame ticks, through slots base to
                // base + frame_count - 1. At the end, loops above 1 count down and restart, so
                // loops 2 plays twice. With loops 1, the run ends by holding the last frame,
                // rewinding a persistent GO, or hiding the GO; it then pauses and calls
                // sprite_on_complete. With loops 0 it restarts forever.
                case BehaviorType.spriteAnim:
                    // A GO that has no frames or is paused stays frozen, timer included.
                    if (go.sprite_frame_count <= 0 || go.sprite_paused) return;
                    go.timer++;
                    if (go.timer < go.sprite_ticks_per_frame) return;
                    go.timer = 0;
                    go.image_index++;
                    if (go.image_index >= go.sprite_base_index + go.sprite_frame_count)
                    {
                        if (go.loops <= 1)
                        {
                            if (go.loops == 1)
                            {
                                if (go.sprite_hold_last_frame)
                                {
                                    go.image_index = go.sprite_base_index + go.sprite_frame_count - 1;
                                    go.sprite_paused = true;
                                }
                                else if (go.sprite_persistent)
                                {
                                    go.image_index = go.sprite_base_index;
                                    go.sprite_paused = true;
                                }
                                else
                                {
                                    go.alpha = 0;
                                    go.image_index = go.sprite_base_index;
                                    go.sprite_paused = true;
                                }
                                go.sprite_on_complete?.Invoke(go);
                                return;
                            }
                        }
                        else
                        {
                            go.loops--;
                        }
                        go.image_index = go.sprite_base_index;
                    }

                    break;
                // Moves while scale changes by angle_speed, reversing at 1.0 and at 0.85. The
                // shirt logo and PileChoicePulse use this behavior.
                case BehaviorType.scale:
                    LinearMovementApply(go, true);
                    go.scale += go.angle_speed;
                    if (go.scale >= 1f)
                        go.angle_speed = -go.angle_speed;
                    if (go.scale <= (0.85f))
                        go.angle_speed = -go.angle_speed;
                    break;
                // Eases toward its destination while alpha changes by angle_speed, reversing at 0
                // and 1. With the indicator's step of 0.03, a full fade takes about 34 ticks.
                case BehaviorType.pulse:
                    DynamicSpeedCalculate(go);
                    go.alpha += go.angle_speed;
                    if (go.alpha >= 1)
                        go.angle_speed = -go.angle_speed;
                    if (go.alpha <= 0)
                        go.angle_speed = -go.angle_speed;
                    LinearMovementApply(go, true);
                    break;
                // Moves like normal and publishes scoreboard_xpos as xpos - 225. The rules and
                // scoreboard panels both use this type, so each one writes the value on its
                // update.
                case BehaviorType.scoreboard:
                    LinearMovementApply(go, true);
                    scoreboard_xpos = go.xpos - 225;
                    break;
                // Moves without rotating and reuses angle_speed as a scale rate. A positive rate
                // grows the GO to a cap of 2.2; a negative rate shrinks it to 0 and then hides it.
                // credits_clicked uses 0.1, so opening from scale 0 takes 22 ticks.
                case BehaviorType.credit:
                    LinearMovementApply(go, false);
                    if (go.angle_speed > 0)
                    {
                        go.scale += go.angle_speed;
                        if (go.scale > 2.2)
                        {
                            go.scale = 2.2f;
                            go.angle_speed = 0;
                        }
                    }
                    if (go.angle_speed < 0)
                    {
                        go.scale += go.angle_speed;
                        if (go.scale < 0)
                        {
                            go.scale = 0;
                            go.angle_speed = 0;
                            go.alpha = 0;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the table's turn into state and moves the indicator under that player's name. The
        /// seat is made relative with (turn - player_num + 4) % 4; turn 1 seen by player 3 gives (1
        /// - 3 + 4) % 4 = 2, the third name GO.
        /// </summary>
        public void TurnIndicatorUpdate()
        {
            if (_state.mytable == null) return;
            _state.currentTurnPlayer = _state.mytable.Turn;
            var pos = (_state.currentTurnPlayer - _state.player_num + 4) % 4;
            indicator_GO.xdest = playerName_GOs[pos].xpos;
            indicator_GO.ydest = playerName_GOs[pos].ypos;
        }

        /// <summary>
        /// Redraws bitmap slot 79, the first count plate appended by art_list_load_into_bitmap,
        /// with the deck size, shifted 2 px left. With no table or deck, the previous deck_left is
        /// drawn again.
        /// </summary>
        public void update_deck_count()
        {
            deck_left = _state.mytable?.the_deck?.Count ?? deck_left;
            var cstr = deck_left.ToString();
            update_card_count(79, cstr, -2);
        }

        /// <summary>
        /// Draws all four hand counts, right-aligned to width 3, into the per-seat overlays,
        /// passing table seats 0 to 3 in the order Team1.Player1, Team2.Player1, Team1.Player2,
        /// Team2.Player2. The local player's table entry then takes its hand and foot sizes from
        /// the local GO lists. Each foot icon shows only while that player's foot_count is above 0.
        /// </summary>
        public void update_player_card_counts()
        {
            // Width 3 pads 7 to "  7"; update_card_count trims it again before drawing, so the
            // padding does not shift the centred text.
            var mesg = $"{_state.mytable.Team1.Player1.hand_count,3}";
            update_player_card_count(0, mesg);
            mesg = $"{_state.mytable.Team2.Player1.hand_count,3}";
            update_player_card_count(1, mesg);
            mesg = $"{_state.mytable.Team1.Player2.hand_count,3}";
            update_player_card_count(2, mesg);
            mesg = $"{_state.mytable.Team2.Player2.hand_count,3}";
            update_player_card_count(3, mesg);

            var p = _state.player_num_to_player_table(_state.player_num);
            p.foot_count = _state.my_foot_go.Count;
            p.hand_count = _state.my_hand_go.Count;
            // i = -player_num turns table seat s into relative icon s - player_num, and
            // FootIconIndexWrap adds 4 once when the result is negative. For player 2, seat 0 maps
            // to icon 2 and seat 3 to icon 1.
            var i = -_state.player_num;
            if (foot_GOs.Count >= 4)
            {
                foot_GOs[FootIconIndexWrap(i)].alpha = _state.mytable.Team1.Player1.foot_count > 0 ? 1.0f : 0.0f;
                foot_GOs[FootIconIndexWrap(i + 1)].alpha = _state.mytable.Team2.Player1.foot_count > 0 ? 1.0f : 0;
                foot_GOs[FootIconIndexWrap(i + 2)].alpha = _state.mytable.Team1.Player2.foot_count > 0 ? 1.0f : 0;
                foot_GOs[FootIconIndexWrap(i + 3)].alpha = _state.mytable.Team2.Player2.foot_count > 0 ? 1.0f : 0;
            }
        }

        /// <summary>
        /// Converts a table seat to a relative one, as TurnIndicatorUpdate does, and draws the text
        /// into that seat's plate with no offset.
        /// </summary>
        private void update_player_card_count(int playerNumber, string text)
        {
            var pos = (playerNumber - _state.player_num + 4) % 4;
            update_card_count(playerHandCountBitmapIndices[pos], text, 0);
        }

        /// <summary>
        /// Inputs from update_player_card_counts lie between -3 and 3, so a single addition of 4
        /// brings negatives into the range 1 to 3.
        /// </summary>
        private int FootIconIndexWrap(int i)
        {
            if (i < 0)
                i += 4;
            return i;
        }

        /// <summary>
        /// The value becomes the icon's alpha directly, so 0 hides it and 1 shows it fully.
        /// </summary>
        public void update_signal_r_status(float state)
        {
            connection_GO.alpha = state;
        }
        /// <summary>
        /// Moves the round arrow to one of four spots 115 px apart, starting at x 1325. Round 2
        /// targets 1555, and round 4 wraps back to the first spot. The round's minimum meld value
        /// is then refreshed in state.
        /// </summary>
        public void display_round()
        {
            var pos = _state.round_num % 4;
            round_GO.xdest = 1325 + (pos * 115);
            _state.UpdateRoundMinValue();
        }

        /// <summary>
        /// Refreshes both sides' book icons and stores each side's natural and unnatural book
        /// counts in state.
        /// </summary>
        public void BookIndicatorsUpdate()
        {
            (_state.natural_books, _state.unnatural_books) = BookIconsUpdate(_state.melds_go, cleanIcon_GOs, dirtyIcon_GOs, dirtyDot_GOs);
            (_state.them_natural_books, _state.them_unnatural_books) = BookIconsUpdate(_state.them_melds_go, cleanIcon_them_GOs, dirtyIcon_them_GOs, dirtyDot_them_GOs);
        }

        /// <summary>
        /// Scans meld slots 1 to 11, skipping slot 0, and drives icon slot - 1. A meld of 7 or more
        /// cards is a book: with wild cards it shows the dirty icon and counts as unnatural;
        /// otherwise it shows the clean icon and counts as natural. Either way its dot is hidden. A
        /// shorter meld shows only a dot, and only when it holds wilds. Needs 12 meld lists and 11
        /// icons of each kind.
        /// </summary>
        private (int,int) BookIconsUpdate(List<GO>[] somemelds, List<GO> cleanIcons, List<GO> dirtyIcons, List<GO> dots)
        {
            var numnaturals = 0;
            var numunnaturals=0;
            for (var i = 1; i < 12; i++)
            {
                var index = i-1;
                if (somemelds[i].Count >= 7)
                {
                    if (_state.MeldContainsWilds(somemelds[i]))
                    {
                        cleanIcons[index].alpha = 0.0f;
                        dirtyIcons[index].alpha = 1.0f;
                    numunnaturals++;
                    }
                    else
                    {
                        cleanIcons[index].alpha = 1.0f;
                    numnaturals++;
                    }
                    dots[index].alpha = 0.0f;
                }
                else
                {
                    if (_state.MeldContainsWilds(somemelds[i]))
                    {
                        dots[index].alpha = 1.0f;
                    }
                    else
                    {
                        dots[index].alpha = 0.0f;
                    }
                    cleanIcons[index].alpha = 0.0f;
                    dirtyIcons[index].alpha = 0.0f;
                }
            }

            return (numnaturals,numunnaturals);
        }

        #region Create bitmaps from card art

        /// <summary>
        /// Copies a rectangle of art into a new 96-DPI bitmap the caller then owns. With no art
        /// given, clip_art.png next to the entry assembly is loaded on every call and disposed
        /// after the copy.
        /// </summary>
        public System.Drawing.Bitmap clip_bitmap(int xpos, int ypos, int xsize, int ysize, System.Drawing.Bitmap art = null)
        {
            // loaded is set only when the file is read here, so only that copy is disposed
            // afterwards and a caller's art is left alone.
            System.Drawing.Bitmap loaded = null;
            if (art is null)
            {
                var bppath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var filename = Path.Combine(Path.Combine(bppath, "Art"), @"clip_art.png");
                using (var file = System.Drawing.Image.FromFile(filename))
                    art = loaded = new System.Drawing.Bitmap(file);
            }

            var srcRect = new System.Drawing.Rectangle(xpos, ypos, xsize, ysize);
            // The destination is a fresh 96-DPI bitmap of the rectangle's size; a width or height
            // of 0 still yields a 1-pixel bitmap.
            var cropped = NewTextureBitmap(srcRect.Width, srcRect.Height);

            // Use the destination bitmap's Graphics so DrawImage uses physical pixel coordinates.
            using (var g = System.Drawing.Graphics.FromImage(cropped))
            {
                g.DrawImage(art, new System.Drawing.Rectangle(0, 0, cropped.Width, cropped.Height), srcRect, System.Drawing.GraphicsUnit.Pixel);
            }
            loaded?.Dispose();
            return cropped;
        }

        // Returns a 96-DPI bitmap of the given pixel dimensions.
        // Using 96 DPI means Graphics.FromImage() operates at 1:1 scale with no implicit
        // scaling, which is the correct behaviour for card-art and sprite frame work.
        private static System.Drawing.Bitmap NewTextureBitmap(int width, int height)
        {
            // Zero or negative sizes become 1, since the Bitmap constructor rejects 0. Empty text
            // and tiny scale factors therefore still produce a bitmap.
            var bmp = new System.Drawing.Bitmap(Math.Max(1, width), Math.Max(1, height));
            bmp.SetResolution(96f, 96f);
            return bmp;
        }

        public System.Drawing.Bitmap ScaleBitmap(System.Drawing.Bitmap source)
        {
            // Returns a new bitmap and does not dispose source; the dpi field shows a worked size.
            float scale = 96f / dpi;
            int newWidth = (int)(source.Width * scale);
            int newHeight = (int)(source.Height * scale);
            
            var result = NewTextureBitmap(newWidth, newHeight);
            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(source, 0, 0, newWidth, newHeight);
            }
            return result;
        }
        
        public System.Drawing.Bitmap ScaleBitmap(System.Drawing.Bitmap source, float manualScale, bool applyDpi)
        {
            // The scale is manualScale alone, or manualScale times 96 / dpi when applyDpi is set.
            // A 79-pixel-wide card at 0.8 without DPI becomes (int)63.2 = 63 pixels.
            float scale = manualScale;
            if (applyDpi)
                scale *= 96f / dpi;
                
            int newWidth = (int)(source.Width * scale);
            int newHeight = (int)(source.Height * scale);
            
            var result = NewTextureBitmap(newWidth, newHeight);
            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(source, 0, 0, newWidth, newHeight);
            }
            return result;
        }

        public System.Drawing.Bitmap MergeBitmaps(System.Drawing.Bitmap bmp1, System.Drawing.Bitmap bmp2, int x, int y)
        {
            // The canvas takes the larger width and height of the two inputs and is not grown by
            // the offset, so parts of bmp2 beyond it are cut off. Neither input is disposed; the
            // caller owns the result.
            int width = Math.Max(bmp1.Width, bmp2.Width);
            int height = Math.Max(bmp1.Height, bmp2.Height);
            var result = NewTextureBitmap(width, height);

            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(bmp1, new System.Drawing.Rectangle(0, 0, bmp1.Width, bmp1.Height));
                g.DrawImage(bmp2, new System.Drawing.Rectangle(x, y, bmp2.Width, bmp2.Height));
            }
            return result;
        }

        public System.Drawing.Bitmap create_string_bmp(string text, System.Drawing.Font font, System.Drawing.Color textColor, System.Drawing.Color backColor, bool outline, System.Drawing.Color o_color)
        {
            // The 1x1 scratch bitmap exists only to provide a Graphics for MeasureString.
            using var initial = NewTextureBitmap(1, 1);
            using var gr = System.Drawing.Graphics.FromImage(initial);

            // Null or empty text returns a 1x1 bitmap; text made of spaces is measured normally.
            if (text.IsNullOrEmpty())
            {
                return NewTextureBitmap(1, 1);
            }

            // Outline mode traces the glyphs as a path and strokes it with a 4 px round-joined pen
            // in o_color. It then fills the path with textColor, all on a bitmap 8 px larger than
            // the measured text.
            if (outline == true)
            {
                var textSize_o = gr.MeasureString(text, font);
                var o_width = (int)Math.Ceiling(textSize_o.Width) + 8;
                var o_height = (int)Math.Ceiling(textSize_o.Height) + 8;
                var img_o = NewTextureBitmap(o_width, o_height);

                using (var gr_o = System.Drawing.Graphics.FromImage(img_o))
                {
                    gr_o.Clear(backColor);
                    gr_o.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    float w0 = 4;

                    // GraphicsPath.AddString takes its size in device units, so the point size is
                    // scaled by DpiY / 72. On these 96-DPI bitmaps, a 24 pt font becomes 32.
                    float emSize = (gr_o.DpiY * font.Size / 72);
                    using (Pen pen = new Pen(o_color, w0) { LineJoin = System.Drawing.Drawing2D.LineJoin.Round })
                    {
                        using (GraphicsPath gp = new GraphicsPath())
                        {
                            // Starting the path at (4, 4), the pen width, keeps the stroke's left
                            // and top edges inside the bitmap; the 8 px padding covers both sides.
                            gp.AddString(text, font.FontFamily, (int)font.Style, emSize, new System.Drawing.PointF(w0, w0), StringFormat.GenericDefault);
                            gr_o.DrawPath(pen, gp);
                            using (var brush = new System.Drawing.SolidBrush(textColor))
                                gr_o.FillPath(brush, gp);

                            return img_o;
                        }
                    }
                }
            }
            else
            {
                // Plain mode sizes the bitmap to the rounded-up measurement and draws antialiased
                // text at the origin.
                var textSize = gr.MeasureString(text, font);
                {
                    var width = (int)Math.Ceiling(textSize.Width);
                    {
                        var height = (int)Math.Ceiling(textSize.Height);
                        {
                            var img = NewTextureBitmap(width, height);
                            using (var gr1 = System.Drawing.Graphics.FromImage(img))
                            {
                                gr1.Clear(backColor);
                                gr1.TextRenderingHint = TextRenderingHint.AntiAlias;
                                using (var brush = new System.Drawing.SolidBrush(textColor))
                                    gr1.DrawString(text, font, brush, 0, 0);
                                return img;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region update bitmaps
        /// <summary>
        /// Stamps overlay onto the current scoreboard bitmap at (70, 24) and swaps the merged
        /// result into the scoreboard slot. The old image is the base, so each call draws on top of
        /// whatever earlier calls left. overlay itself is not disposed here.
        /// </summary>
        public void update_score_bmp(System.Drawing.Bitmap overlay)
        {
            // The old image is read, disposed and replaced under the lock the Direct2D copy is
            // made under.
            lock (_lock_bitmaps)
            {
                Bitmap oldBmp = bitmap_list[(int)art_index.scoreboard];
                var cc = MergeBitmaps(oldBmp, overlay, 70, 24);
                bitmap_list[(int)art_index.scoreboard].Dispose();
                bitmap_list[(int)art_index.scoreboard] = cc;
                replacement_bitmaps.Add((int)art_index.scoreboard);
            }
            reload_graphics = true;
        }

        /// <summary>
        /// Takes ownership of overlay: it becomes the slot's bitmap and the previous one is
        /// disposed. Calls made before the summary slot exists are ignored.
        /// </summary>
        public void update_score_summary_bmp(System.Drawing.Bitmap overlay)
        {
            if (scoreSummaryBitmapIndex < 0)
                return;

            lock (_lock_bitmaps)
            {
                bitmap_list[scoreSummaryBitmapIndex]?.Dispose();
                bitmap_list[scoreSummaryBitmapIndex] = overlay;
                replacement_bitmaps.Add(scoreSummaryBitmapIndex);
            }
            reload_graphics = true;
        }

        /// <summary>
        /// Composes the round-over panel from a clipped backdrop scaled 5.5 times and a title: game
        /// over when round_num is 3, round over otherwise. Each player gets one outlined line, plus
        /// an OK mark when their vote bit is set. The local foot cards are added when any remain.
        /// The result replaces the round_over_box slot.
        /// </summary>
        public void build_round_over_bitmap()
        {
            TableHandAndFoot mytable = _state.mytable;
            var crp_main = clip_bitmap(0, 1196, 220, 106);
            // 220 by 106 at a scale of 5.5 gives 1210 by 583 pixels.
            crp_main = ScaleBitmap(crp_main, 5.5f, false);
            if (_state.round_num == 3) crp_main = MergeBitmaps(crp_main, ScaleBitmap(bitmap_list[(int)art_index.game_over_text], 1.5f, false), 350, 35);
            else crp_main = MergeBitmaps(crp_main, ScaleBitmap(bitmap_list[(int)art_index.round_over_text], 1.5f, false), 320, 35);
            System.Drawing.Font S_font = new System.Drawing.Font("Consolas", 26, FontStyle.Bold);
            System.Drawing.Font X_font = new System.Drawing.Font("Consolas", 24, FontStyle.Bold);
            // Same seat order as update_player_card_counts, and bit i of votes_for_next_round
            // belongs to players[i]. For example, votes of 0b0101 mark Team1.Player1 and
            // Team1.Player2.
            var players = new Models.Player[] { mytable.Team1.Player1, mytable.Team2.Player1, mytable.Team1.Player2, mytable.Team2.Player2 };

            var colors = new System.Drawing.Color[] { System.Drawing.Color.LightGray, System.Drawing.Color.FloralWhite, System.Drawing.Color.LightGray, System.Drawing.Color.FloralWhite };
            int[] yoff = new int[] { 120, 160, 200, 240 };
            for (var i = 0; i < 4; i++)
            {
                // Left-aligned fields, 15 characters for the name and 3 for each value, line the
                // columns up in the monospaced font.
                var abc = $"{players[i].Name,-15} Hand = {players[i].hand_value,-3} Foot = {players[i].foot_value,-3}";
                var bmp_main = create_string_bmp(abc, S_font, colors[i], Color.Transparent, true, Color.Black);
                crp_main = MergeBitmaps(crp_main, bmp_main, 130, yoff[i]);
                var agree = (_state.votes_for_next_round & (1 << i)) != 0;
                if (agree == true)
                {
                    bmp_main = create_string_bmp("OK", X_font, Color.LimeGreen, Color.Transparent, true, Color.Black);
                    crp_main = MergeBitmaps(crp_main, bmp_main, 50, yoff[i]);

                }
            }
            if (_state.my_foot_go.Count != 0)
            {
                Bitmap bmp_foots = create_string_bmp("Foot", S_font, Color.Black, Color.Transparent, false, Color.Black);
                crp_main = MergeBitmaps(crp_main, bmp_foots, 50, 380);
                // The foot is sorted and stored back in state before drawing. Each card is then
                // drawn 66 px to the right of the last, starting at x 170.
                _state.my_foot_go = _state.sort_cards(_state.my_foot_go);
                for (int i = 0; i < _state.my_foot_go.Count; i++)
                {
                    // Card art comes from the face slots via get_image_index, scaled to 0.8.
                    var t = get_image_index(_state.my_foot_go[i].card);
                    bmp_foots = ScaleBitmap(bitmap_list[t], 0.8f, false);
                    crp_main = MergeBitmaps(crp_main, bmp_foots, 170 + (i * 66), 350);
                }

            }
            // Only the final swap runs under the lock; all the composition above happens outside
            // it.
            lock (_lock_bitmaps)
            {
                bitmap_list[(int)art_index.round_over_box]?.Dispose();
                bitmap_list[(int)art_index.round_over_box] = crp_main;
                replacement_bitmaps.Add((int)art_index.round_over_box);
            }
            reload_graphics = true;
            S_font.Dispose();
            X_font.Dispose();
        }

        /// <summary>
        /// This function replaces text over the deck and draw pile count.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="str"></param>
        /// <param name="offsetscaling">Amount to move right since deck is red and fully renders vs discard which
        /// leaves a large srroundong white margin</param>
        private void update_card_count(int index, string str, int offsetscaling)
        {
           
            // The whole render runs inside the lock. An index outside the list returns before any
            // work is done.
            lock (_lock_bitmaps)
            {

                if (index < 0 || index >= bitmap_list.Count) return;
                // Null becomes empty and whitespace is trimmed, so padded counts centre on their
                // digits.
                str = (str ?? string.Empty).Trim();

                Bitmap crp_str = null!;
                try
                {
                    // Each call clips a fresh 63x37 plate from clip_art.png, which clip_bitmap
                    // reads from disk on every call. A failure logs a warning and leaves the slot
                    // unchanged.
                    crp_str = clip_bitmap(739, 555, 63, 37);
                }
                catch
                {
                    _logger.Warn("Bitmap Clip failure");
                    return;
                }
                try
                {
                    using (var gr = System.Drawing.Graphics.FromImage(crp_str))
                    {
                        gr.TextRenderingHint = TextRenderingHint.AntiAlias;
                        StringFormat formatDrawString = new StringFormat();
                        formatDrawString.Alignment = StringAlignment.Center;
                        formatDrawString.LineAlignment = StringAlignment.Center;
                        formatDrawString.FormatFlags = StringFormatFlags.NoWrap;
                        using (formatDrawString)
                        using (var brush = new System.Drawing.SolidBrush(Color.Black))
                        {
                            // Text is centred in the plate. offsetscaling moves the layout box, so
                            // -2 shifts the centre 2 px left.
                            gr.DrawString(str, _cardCountFont, brush, new System.Drawing.RectangleF(offsetscaling, 0f, crp_str.Width, crp_str.Height), formatDrawString);
                        }
                    }
                }
                catch
                {
                    _logger.Warn("Create string failed");
                    // The plate is disposed on a failed render, so the slot keeps its previous
                    // bitmap.
                    crp_str.Dispose();
                    return;
                }
                try
                {
                    bitmap_list[index]?.Dispose();
                    bitmap_list[index] = crp_str;
                    replacement_bitmaps.Add(index);
                    reload_graphics = true;
                }
                catch
                {
                    _logger.Warn("bitmap replace failed");
                }
            }
        }

        /// <summary>
        /// Renders each seat's name into the slot its name GO shows. Relative seat i shows table
        /// player (player_num + i) % 4, and even values of i get the local team colour. For player
        /// 0 or 2 that colour is deep sky blue; for player 1 or 3 it is hot pink. Table players 0
        /// and 2 therefore always appear in deep sky blue, and 1 and 3 in hot pink, whoever is
        /// viewing.
        /// </summary>
        public void set_player_names()
        {
            System.Drawing.Font tfont = new System.Drawing.Font("Times New Roman", 24, FontStyle.Bold);
            var name_color_1 = Color.Cyan;
            var name_color_2 = Color.Cyan;
            if (_state.player_num == 0 || _state.player_num == 2)
            {
                name_color_1 = Color.DeepSkyBlue;
                name_color_2 = Color.HotPink;
            }
            else
            {
                name_color_2 = Color.DeepSkyBlue;
                name_color_1 = Color.HotPink;
            }          
            lock (_lock_bitmaps)
            {
                for (int i = 0; i < 4; i++)
                {
                    int p_num = (_state.player_num + i) % 4;
                    var PlayerX = _state.player_num_to_player_table(p_num);
                    
                    var name_color = i % 2 == 0 ? name_color_1 : name_color_2;
                    var bmp_str = create_string_bmp(PlayerX.Name, tfont, name_color, Color.Transparent, true, Color.Black);
                    var insertdex = playerName_GOs[i].image_index;
                    // Dispose, RemoveAt and Insert at the same index keep every other slot at its
                    // index.
                    bitmap_list[insertdex].Dispose();
                    bitmap_list.RemoveAt(insertdex);
                    bitmap_list.Insert(insertdex, bmp_str);
                    replacement_bitmaps.Add(insertdex);
                }
            }
            reload_graphics = true;
            tfont.Dispose();
        }
        #endregion

        public void QueueSound(snd sound)
        {
            lock (_lock_sound_que)
            {
                sound_que.Add(sound);
            }
        }

        /// <summary>
        /// With on, the shoe and the top discard start the scale pulse, each paired with its
        /// earlier BehaviorType. GOs already pulsing are skipped, so repeated calls keep the first
        /// saved type. With off, each saved type is restored, scale is set to 1 and the angle
        /// fields to 0, and the list is emptied.
        /// </summary>
        public void PileChoicePulse(bool on)
        {
            if (!on)
            {
                foreach (var p in pileChoiceGOs)
                {
                    p.card.type = p.original;
                    p.card.scale = 1f;
                    p.card.angle = 0f;
                    p.card.angle_speed = 0f;
                }
                pileChoiceGOs.Clear();
                return;
            }

            var pulseTargets = new List<GO>();
            if (shoe_GO != null)
            {
                pulseTargets.Add(shoe_GO);
            }

            if (_state.discard_go.Count > 0)
            {
                // ^1 is the last card, the top of the discard pile.
                pulseTargets.Add(_state.discard_go[^1]);
            }

            foreach (var card in pulseTargets)
            {
                if (pileChoiceGOs.Any(x => ReferenceEquals(x.card, card))) continue;
                pileChoiceGOs.Add((card, card.type));
                card.type = BehaviorType.scale;
                card.scale = 1f;
                // Starting at scale 1 with a negative step makes the pulse shrink first, toward
                // 0.85.
                card.angle_speed = -PileChoicePulseSpeed;
            }
        }

        /// <summary>
        /// Maps color 3, 2 and 1 to error, warning and info, and anything else to debug. The
        /// caller's member name and line number are filled in by CallerMemberName and
        /// CallerLineNumber.
        /// </summary>
        public void debug_out(string msg, int color = 0,
            [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            switch (color)
            {
                case 3: _logger.Error(msg, member, line); break;
                case 2: _logger.Warn(msg, member, line); break;
                case 1: _logger.Info(msg, member, line); break;
                default: _logger.Debug(msg, member, line); break;
            }
        }

        # region CreateBitmaps
        /// <summary>
        /// Builds bitmap_list once, appending in a fixed order that art_index values and hard-coded
        /// slot numbers depend on. The order is: 52 faces, 8 more tiles from the row below, UI
        /// pieces clipped from clip_art.png, rendered text, blank count plates, the summary canvas,
        /// 35 banana frames and the badge. It returns at once if the list already holds anything,
        /// and queues every slot at the end.
        /// </summary>
        public void art_list_load_into_bitmap()
        {
            if (bitmap_list.Count > 0) return;
            Bitmap abc;
            System.Drawing.Font S_font;
            //cards
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 13; x++)
                {
                    // Tiles are 79 by 123 pixels on a grid. Column x of row y starts at (79x,
                    // 123y), so its slot is y * 13 + x, matching get_image_index.
                    var xpos = x * 79;
                    var ypos = y * 123;
                    abc = clip_bitmap(xpos, ypos, 79, 123, Properties.Resources.cards1);
                    bitmap_list.Add(abc);
                }
            }
            //jokers and backs
            for (int y = 0; y < 8; y++)
            {
                // The row below the four suits, at y 492, holds eight more tiles, which become
                // slots 52 to 59.
                var xpos = y * 79;
                var ypos = 4 * 123;
                abc = clip_bitmap(xpos, ypos, 79, 123, Properties.Resources.cards1);
                bitmap_list.Add(abc);
            }
            //foot
            abc = clip_bitmap(949, 487, 76, 30);
            // From here on, pieces without an explicit art argument are read from clip_art.png,
            // once per clip_bitmap call.
            bitmap_list.Add(abc);
            abc = clip_bitmap(949, 518, 76, 30);
            bitmap_list.Add(abc);
            ///Draw selection Arrows
            abc = clip_bitmap(641, 563, 94, 52);
            bitmap_list.Add(abc);
            ///Main Game Table
            bitmap_list.Add(Properties.Resources.Table_top1);
            ///Discard Pile area
            abc = clip_bitmap(642, 1135, 378, 165);
            bitmap_list.Add(abc);
            abc = clip_bitmap(976, 550, 51, 44);
            bitmap_list.Add(abc);

            // These labels are rendered text bitmaps with a black outline.
            S_font = new System.Drawing.Font("Times New Roman", 16, FontStyle.Bold);
            abc = create_string_bmp("50 Pts", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 16, FontStyle.Bold);
            abc = create_string_bmp("100 Pts", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 16, FontStyle.Bold);
            abc = create_string_bmp("150 Pts", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 16, FontStyle.Bold);
            abc = create_string_bmp("200 Pts", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);



            //clean icon
            abc = clip_bitmap(640, 498, 56, 55);
            bitmap_list.Add(abc);

            //brown book labels
            S_font = new System.Drawing.Font("Times New Roman", 28, FontStyle.Bold);
            // A single space still measures to a non-empty size, so these slots get outlined blank
            // bitmaps of that size.
            abc = create_string_bmp(" ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 28, FontStyle.Bold);
            abc = create_string_bmp(" ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 28, FontStyle.Bold);
            abc = create_string_bmp(" ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 28, FontStyle.Bold);
            abc = create_string_bmp(" ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);

            //natural score box
            abc = clip_bitmap(707, 497, 212, 56);
            bitmap_list.Add(abc);

            //hand
            abc = clip_bitmap(0, 616, 403, 426);
            bitmap_list.Add(abc);

            //foot
            abc = clip_bitmap(409, 616, 403, 512);
            bitmap_list.Add(abc);


            //undo
            if (_state.mytable != null && _state.mytable.Options.HasFlag(HandAndFootGameOptions.True_hearts))
            {
                //red hearts
                abc = clip_bitmap(0, 326, 458, 78);
                // Which 458 by 78 strip fills this slot depends on the table's True_hearts option.
                // With no table yet, the strip at y 408 is used.
                bitmap_list.Add(abc);
            }
            else
            {
                //red diamonds as hearts
                abc = clip_bitmap(0, 408, 458, 78);
                bitmap_list.Add(abc);
            }

            //ProtoValue for card size calculation
            abc = clip_bitmap(739, 555, 63, 37);
            // This plate lands in slot 79, the one update_deck_count redraws.
            bitmap_list.Add(abc);

            // Given the appends above, the loop counter matches the slot each plate lands in, 80
            // to 88. playerHandCountBitmapIndices and the other seats' overlays use some of these
            // slots.
            for (int c = 80; c <= 88; c++)
            {
                abc = clip_bitmap(739, 555, 63, 37);
                bitmap_list.Add(abc);
            }
            //Round Complete Panel
            abc = clip_bitmap(0, 1196, 220, 100);
            bitmap_list.Add(abc);

            //Round Complete border
            abc = clip_bitmap(0, 1302, 388, 48);
            bitmap_list.Add(abc);

            //Round Complete border 1350 to 1394
            abc = clip_bitmap(0, 1350, 297, 44);
            bitmap_list.Add(abc);

            abc = clip_bitmap(496, 1301, 258, 185);
            bitmap_list.Add(abc);

            //Round Complete Panel
            S_font = new System.Drawing.Font("Times New Roman", 28, FontStyle.Bold);
            // Four outlined 28 pt sample lines fill these slots.
            abc = create_string_bmp("Player 1    Hand = 30    Foot =15", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            abc = create_string_bmp("Player 2    Hand = 20    Foot = 25 ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            abc = create_string_bmp("Player 3    Hand = 30    Foot = 35  ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);
            abc = create_string_bmp("Player 4    Hand - 40    Foot = 45  ", S_font, Color.Cyan, Color.Transparent, true, Color.Black);
            bitmap_list.Add(abc);

            ///////////scoreboard
            abc = clip_bitmap(828, 624, 105, 98);
            bitmap_list.Add(abc);
            abc = clip_bitmap(831, 726, 107, 108);
            bitmap_list.Add(abc);
            abc = clip_bitmap(946, 603, 73, 132);
            bitmap_list.Add(abc);

            abc = clip_bitmap(824, 830, 137, 138);
            bitmap_list.Add(abc);

            //Heckles
            S_font = new System.Drawing.Font("Times New Roman", 32, FontStyle.Bold);
            // The heckle placeholders are plain black text with no outline.
            abc = create_string_bmp("Heckle 1", S_font, Color.Black, Color.Transparent, false, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 32, FontStyle.Bold);
            abc = create_string_bmp("Heckle 2", S_font, Color.Black, Color.Transparent, false, Color.Black);
            bitmap_list.Add(abc);
            S_font = new System.Drawing.Font("Times New Roman", 32, FontStyle.Bold);
            abc = create_string_bmp("Heckle 3", S_font, Color.Black, Color.Transparent, false, Color.Black);
            bitmap_list.Add(abc);


            abc = clip_bitmap(0, 0, 473, 284);
            bitmap_list.Add(abc);
            //dot
            abc = clip_bitmap(1005, 467, 20, 20);
            bitmap_list.Add(abc);
            //num of cards overlay
            abc = clip_bitmap(739, 555, 63, 37);
            bitmap_list.Add(abc);
            //connect status
            abc = clip_bitmap(707, 497, 212, 56);
            bitmap_list.Add(abc);
            //credits
            abc = clip_bitmap(469, 385, 102, 101);
            bitmap_list.Add(abc);
            //score summary overlay
            scoreSummaryBitmapIndex = bitmap_list.Count;
            // scoreSummaryBitmapIndex was set to Count just before this, so it names this bitmap's
            // slot. The canvas starts fully transparent.
            var summaryBmp = NewTextureBitmap(190, 42);
            using (var g = System.Drawing.Graphics.FromImage(summaryBmp))
            {
                g.Clear(Color.Transparent);
            }
            bitmap_list.Add(summaryBmp);

            //dancing banana frames
            clip_animation(5, 7, 196, 196, (Bitmap)Properties.Resources.Dancing_banana_male_8x8.Clone());

            //group badge
            var badgePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Art", "DalroVelBadge.png");
            // Before this point, clip_animation appended the 35 frames of the 5 by 7 banana sheet,
            // each 196 pixels square. The badge file is then redrawn into a fixed 378 by 135
            // bitmap with high-quality scaling, and its slot is recorded just before the add.
            using (var badgeSource = new Bitmap(badgePath))
            {
                var badgeBmp = NewTextureBitmap(378, 135);
                using (var g = System.Drawing.Graphics.FromImage(badgeBmp))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(badgeSource, new System.Drawing.Rectangle(0, 0, badgeBmp.Width, badgeBmp.Height));
                }
                dalroVelBadgeBitmapIndex = bitmap_list.Count;
                bitmap_list.Add(badgeBmp);
            }

            lock (_lock_bitmaps)
            {
                // Queues every slot from 0 to Count - 1, so the whole list counts as changed.
                for (int i = 0; bitmap_list.Count > i; i++)
                {
                    replacement_bitmaps.Add(i);
                }
            }
            reload_graphics = true;
        }

        /// <summary>
        /// Cuts a contact sheet into xframes * yframes cells of xsize by ysize and appends them row
        /// by row. Cell (x, y) comes from (x * xsize, y * ysize), so the 5 by 7 banana sheet yields
        /// 35 slots.
        /// </summary>
        private void clip_animation(int xframes, int yframes, int xsize, int ysize, System.Drawing.Bitmap contact_sheet)
        {
            for (int y = 0; y < yframes; y++)
            {
                for (int x = 0; x < xframes; x++)
                {
                    var frame = clip_bitmap(x * xsize, y * ysize, xsize, ysize, contact_sheet);
                    bitmap_list.Add(frame);
                }
            }
        }

        /// <summary>
        /// Creates 22 hidden dot GOs, 11 per side, at x = 423 + 100 * i for i from 0 to 10. Ours
        /// sit at y 658 and theirs at y 382. Each goes into background_go and its side's list, and
        /// BookIconsUpdate then sets their alpha.
        /// </summary>
        private void create_dirty_dot_goes()
        {
            var go = create_go(art_index.dirty_dot, 423 + 0 * 100, 658, 423 + 0 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 1 * 100, 658, 423 + 1 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 2 * 100, 658, 423 + 2 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 3 * 100, 658, 423 + 3 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 4 * 100, 658, 423 + 4 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 5 * 100, 658, 423 + 5 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 6 * 100, 658, 423 + 6 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 7 * 100, 658, 423 + 7 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 8 * 100, 658, 423 + 8 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 9 * 100, 658, 423 + 9 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 10 * 100, 658, 423 + 10 * 100, 658, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 0 * 100, 382, 423 + 0 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 1 * 100, 382, 423 + 1 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 2 * 100, 382, 423 + 2 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 3 * 100, 382, 423 + 3 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 4 * 100, 382, 423 + 4 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 5 * 100, 382, 423 + 5 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 6 * 100, 382, 423 + 6 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 7 * 100, 382, 423 + 7 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 8 * 100, 382, 423 + 8 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 9 * 100, 382, 423 + 9 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);
            go = create_go(art_index.dirty_dot, 423 + 10 * 100, 382, 423 + 10 * 100, 382, 0, 0, 1.7f, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyDot_them_GOs.Add(go);

        }

        /// <summary>
        /// Creates 44 hidden book icons: dirty then clean for our side at y 660, then dirty then
        /// clean for theirs at y 384. Each row runs at x = 423 + 100 * i. A slot's clean and dirty
        /// icons share a position, so alpha alone decides which one is seen.
        /// </summary>
        private void create_book_status_goes()
        {
            var go = create_go(art_index.dirty_meld, 423 + 0 * 100, 660, 423 + 0 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 1 * 100, 660, 423 + 1 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 2 * 100, 660, 423 + 2 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 3 * 100, 660, 423 + 3 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 4 * 100, 660, 423 + 4 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 5 * 100, 660, 423 + 5 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 6 * 100, 660, 423 + 6 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 7 * 100, 660, 423 + 7 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 8 * 100, 660, 423 + 8 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 9 * 100, 660, 423 + 9 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 10 * 100, 660, 423 + 10 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_GOs.Add(go);



            go = create_go(art_index.clean_meld, 423 + 0 * 100, 660, 423 + 0 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 1 * 100, 660, 423 + 1 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 2 * 100, 660, 423 + 2 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 3 * 100, 660, 423 + 3 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 4 * 100, 660, 423 + 4 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 5 * 100, 660, 423 + 5 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 6 * 100, 660, 423 + 6 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 7 * 100, 660, 423 + 7 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 8 * 100, 660, 423 + 8 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 9 * 100, 660, 423 + 9 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 10 * 100, 660, 423 + 10 * 100, 660, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_GOs.Add(go);


            go = create_go(art_index.dirty_meld, 423 + 0 * 100, 384, 423 + 0 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 1 * 100, 384, 423 + 1 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 2 * 100, 384, 423 + 2 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 3 * 100, 384, 423 + 3 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 4 * 100, 384, 423 + 4 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 5 * 100, 384, 423 + 5 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 6 * 100, 384, 423 + 6 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 7 * 100, 384, 423 + 7 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 8 * 100, 384, 423 + 8 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 9 * 100, 384, 423 + 9 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);
            go = create_go(art_index.dirty_meld, 423 + 10 * 100, 384, 423 + 10 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            dirtyIcon_them_GOs.Add(go);

            go = create_go(art_index.clean_meld, 423 + 0 * 100, 384, 423 + 0 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 1 * 100, 384, 423 + 1 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 2 * 100, 384, 423 + 2 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 3 * 100, 384, 423 + 3 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 4 * 100, 384, 423 + 4 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 5 * 100, 384, 423 + 5 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 6 * 100, 384, 423 + 6 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 7 * 100, 384, 423 + 7 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 8 * 100, 384, 423 + 8 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 9 * 100, 384, 423 + 9 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
            go = create_go(art_index.clean_meld, 423 + 10 * 100, 384, 423 + 10 * 100, 384, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.alpha = 0;
            background_go.Add(go);
            cleanIcon_them_GOs.Add(go);
        }

        /// <summary>
        /// Flips each hand card's selection rather than selecting all, and draws selected cards at
        /// 60% alpha. Clicking the turn indicator calls it.
        /// </summary>
        private void select_all_hand()
        {
            for (int i = 0; i < _state.my_hand_go.Count; i++)
            {
                _state.my_hand_go[i].selected = !_state.my_hand_go[i].selected;
                _state.my_hand_go[i].alpha = _state.my_hand_go[i].selected ? 0.6f : 1f;
            }
        }
        /// <summary>
        /// Moves the local foot pile between (620, 1010) and (1630, 605), deciding by its current
        /// xpos. Only the position changes; the noAction behavior leaves the pile where it is put.
        /// </summary>
        private void mom_mode()
        {
            var o = foot_GOs[0];
            if (o.xpos == 620)
            {
                o.xpos = 1630;
                o.ypos = 605;
            }
            else
            {
                o.xpos = 620;
                o.ypos = 1010;
            }
        }
        /// <summary>
        /// Slides the rules panel between 2092 and 1727 (2092 - 365). The scoreboard behavior moves
        /// it 20 px per tick, so each slide takes about 19 ticks.
        /// </summary>
        private void toggle_rules()
        {
            if (!rules_shown)
            {
                rules_GO.xdest = scoreboard_retracted - 365;
                rules_shown = true;
            }
            else
            {
                rules_GO.xdest = scoreboard_retracted;
                rules_shown = false;
            }
        }
        /// <summary>
        /// Totals points before toggling unless the round is already over, then slides the
        /// scoreboard the same way toggle_rules slides its panel.
        /// </summary>
        private void toggle_scoreboard()
        {
            var table = _state.mytable;
            if (table is null || table.state != GameStateHandAndFoot.RoundOver)
                _state.total_all_points();
            if (!score_shown)
            {
                scoreboard_GO.xdest = scoreboard_retracted - 365;
                score_shown = true;
            }
            else
            {
                scoreboard_GO.xdest = scoreboard_retracted;
                score_shown = false;
            }
        }
        /// <summary>
        /// Closed credits (alpha 0) open: they are shown, aimed at (900, 430) and grown at 0.1 per
        /// tick. Open credits head back to (360, 50) and shrink; the credit behavior hides them at
        /// scale 0, so the next click opens them again.
        /// </summary>
        private void credits_clicked()
        {
            var go = credits_GO;
            if (go.alpha == 0)
            {
                go.alpha = 1;
                go.xdest = 900;
                go.ydest = 430;
                go.xspeed = 25;
                go.yspeed = 18;
                go.angle_speed = 0.1f;
            }
            else
            {
                go.xdest = 360;
                go.ydest = 50;
                go.angle_speed = -0.1f;
            }
        }

        /// <summary>
        /// Replaces the 52 face slots and the 8 tiles after them from the chosen sheet. Styles 0
        /// and 1 are embedded resources and style 2 is cards4.png from the Art folder. Any other
        /// style returns with nothing changed. Slot 55 is left as it is. Calling with the style
        /// already loaded returns at once.
        /// </summary>
        public void change_cardfronts(int frontstyle)
        {
            if (active_cfront == frontstyle)
                return;
            string bppath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            bppath = Path.Combine(bppath, "Art");
            Bitmap frontSheet = null;
            if (frontstyle == 0) frontSheet = Properties.Resources.cards1;
            if (frontstyle == 1) frontSheet = Properties.Resources.cards2;
            if (frontstyle == 2) using (var sheet = Image.FromFile(Path.Combine(bppath, "cards4.png"))) frontSheet = new Bitmap(sheet);
            // An unknown style returns before active_cfront changes, so the current fronts stay
            // marked as loaded.
            if (frontSheet is null) return;
            active_cfront = frontstyle;

            Bitmap crp;
            var xc = 0;
            // The fronts are disposed and replaced under the lock the Direct2D copies are made under.
            lock (_lock_bitmaps)
            {
                for (var y = 0; y < 4; y++)
                {
                    for (var x = 0; x < 13; x++)
                    {
                        var xpos = x * 79;
                        var ypos = y * 123;
                        crp = clip_bitmap(xpos, ypos, 79, 123, frontSheet);
                        bitmap_list[xc]?.Dispose();
                        bitmap_list[xc] = crp;
                        xc++;
                    }
                }
                //jokers and backs
                for (var y = 0; y < 8; y++)
                {
                    var xpos = y * 79;
                    var ypos = 4 * 123;
                    if (xc != 55)
                    {
                        crp = clip_bitmap(xpos, ypos, 79, 123, frontSheet);
                        bitmap_list[xc]?.Dispose();
                        bitmap_list[xc] = crp;
                    }
                    xc++;
                }
                // xc ends at 60, so slots 0 to 59 are all queued, 55 included.
                for (int i = 0; i < xc; i++) { replacement_bitmaps.Add(i); }
            }
            frontSheet.Dispose();
            reload_graphics = true;
        }
        /// <summary>
        /// Backs are 79 by 123 tiles in the BackJokers sheet. Styles 0 to 8 come from the top row,
        /// and 9 and above from the second row at y 123. For example, style 11 clips from x = 2 *
        /// 79 = 158. The new back replaces the card_back slot under the lock.
        /// </summary>
        public void change_cardback(int backstyle)
        {
            if (active_cback == backstyle)
                return;
            active_cback = backstyle;
            int ypos;
            int xpos;
            if (backstyle < 9)
            {
                ypos = 0;
                xpos = backstyle * 79;
            }
            else
            {
                ypos = 123;
                xpos = (backstyle - 9) * 79;
            }

            var crp = clip_bitmap(xpos, ypos, 79, 123, Properties.Resources.BackJokers);
            lock (_lock_bitmaps) 
            { 
                bitmap_list[(int)art_index.card_back]?.Dispose();
                bitmap_list[(int)art_index.card_back] = crp;
                replacement_bitmaps.Add((int)art_index.card_back);
                reload_graphics = true;
            }
        }
        /// <summary>
        /// Runs at the end of the fixed GO setup in GOsLoad. A wrong count throws before any sprite
        /// sheet loads, because methods such as BookIconsUpdate and update_player_card_counts index
        /// these lists directly.
        /// </summary>
        private void ValidateBackgroundHandleLists()
        {
            ValidateHandleList(nameof(playerName_GOs), playerName_GOs.Count, 4);
            ValidateHandleList(nameof(playerHandCountBitmapIndices), playerHandCountBitmapIndices.Count, 4);
            ValidateHandleList(nameof(otherPlayerHandCount_GOs), otherPlayerHandCount_GOs.Count, 3);
            ValidateHandleList(nameof(foot_GOs), foot_GOs.Count, 4);
            ValidateHandleList(nameof(heckle_GOs), heckle_GOs.Count, 3);
            ValidateHandleList(nameof(dirtyDot_GOs), dirtyDot_GOs.Count, 11);
            ValidateHandleList(nameof(dirtyDot_them_GOs), dirtyDot_them_GOs.Count, 11);
            ValidateHandleList(nameof(dirtyIcon_GOs), dirtyIcon_GOs.Count, 11);
            ValidateHandleList(nameof(cleanIcon_GOs), cleanIcon_GOs.Count, 11);
            ValidateHandleList(nameof(dirtyIcon_them_GOs), dirtyIcon_them_GOs.Count, 11);
            ValidateHandleList(nameof(cleanIcon_them_GOs), cleanIcon_them_GOs.Count, 11);
        }

        private static void ValidateHandleList(string name, int actual, int expected)
        {
            if (actual != expected)
            {
                throw new InvalidOperationException(
                    $"{name} expected {expected} handles, found {actual}.");
            }
        }

        /// <summary>
        /// Maps a display name to a table image. Smooth Green and unknown names use the embedded
        /// resource; the others load Table_top2.jpg to Table_top8.jpg from the Art folder. Only the
        /// table_top slot is replaced and queued.
        /// </summary>
        public void background_style_changed(string style)
        {
            string bppath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            bppath = Path.Combine(bppath, "Art");
            switch (style)
            {
                case "Smooth Green":
                    bitmap_list[(int)art_index.table_top] = Properties.Resources.Table_top1;
                    break;
                case "Textured Green":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top2.jpg")).Clone();
                    break;

                case "Cloth Cream":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top3.jpg")).Clone();
                    break;


                case "Cloth Blue":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top4.jpg")).Clone();
                    break;

                case "Textured Cream":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top5.jpg")).Clone();
                    break;

                case "Textured Deep Green":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top6.jpg")).Clone();
                    break;

                case "Textured Wood":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top7.jpg")).Clone();
                    break;

                case "White Marble":
                    bitmap_list[(int)art_index.table_top] = (Bitmap)Image.FromFile(Path.Combine(bppath, "Table_top8.jpg")).Clone();
                    break;

                default:
                    bitmap_list[(int)art_index.table_top] = Properties.Resources.Table_top1;
                    break;

            }
            lock (_lock_bitmaps) { replacement_bitmaps.Add((int)art_index.table_top); }
            reload_graphics = true;


        }

        /// <summary>
        /// Loads a sprite sheet PNG and splits it into individual frames added to bitmap_list.
        /// Returns (startIndex, sheet) in bitmap_list.
        /// </summary>
        public (int startIndex, SpriteSheetLoader.SpriteSheet sheet) LoadSpriteSheet(string pngPath)
        {
            var bppath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Backslashes in pngPath become the platform's directory separator, so the backslash
            // paths used in GOsLoad resolve on any platform.
            var fullPath = Path.Combine(bppath, pngPath.Replace('\\', Path.DirectorySeparatorChar));
            var sheet = SpriteSheetLoader.Load(fullPath);
            int startIndex;
            lock (_lock_bitmaps)
            {
                // Frames take consecutive slots starting at startIndex, and each is queued as it
                // is added.
                startIndex = bitmap_list.Count;
                foreach (var frame in sheet.Frames)
                {
                    bitmap_list.Add(frame);
                    replacement_bitmaps.Add(bitmap_list.Count - 1);
                }
            }
            reload_graphics = true;
            return (startIndex, sheet);
        }

        public GO create_PlayableSpriteAnimation((int startIndex, SpriteSheetLoader.SpriteSheet sheet) spriteData, int x, int y, float scale = 1, int loops = 0, int ticksPerFrame = 0, int fps = 10, bool paused = false, bool persistent = false, bool holdLastFrame = false, Action<GO> onBegin = null, Action<GO> onComplete = null)
        {
            // Uses the loaded sheet's frame count together with its start slot.
            return create_PlayableSpriteAnimation(spriteData.startIndex, spriteData.sheet.Frames.Count, x, y, scale, loops, ticksPerFrame, fps, paused, persistent, holdLastFrame, onBegin, onComplete);
        }

        public GO create_PlayableSpriteAnimation(string spriteSheetName, int x, int y, float scale = 1, int loops = 0, int ticksPerFrame = 0, int fps = 10, bool paused = false, bool persistent = false, bool holdLastFrame = false, Action<GO> onBegin = null, Action<GO> onComplete = null)
        {
            // Loads the sheet on every call, so each call appends another set of its frames to
            // bitmap_list.
            return create_PlayableSpriteAnimation(LoadSpriteSheet(spriteSheetName), x, y, scale, loops, ticksPerFrame, fps, paused, persistent, holdLastFrame, onBegin, onComplete);
        }

        /// <summary>
        /// Frame timing: an explicit ticksPerFrame wins. Otherwise it is 60 / fps with integer
        /// division and a minimum of 1, so 10 fps gives 6 ticks and 120 fps gives 1; with fps 0 it
        /// becomes 4. Negative loops become 0, which repeats forever. onBegin is stored on the GO
        /// but not called here.
        /// </summary>
        public GO create_PlayableSpriteAnimation(int baseIndex, int frameCount, int x, int y, float scale = 1, int loops = 0, int ticksPerFrame = 0, int fps = 10, bool paused = false, bool persistent = false, bool holdLastFrame = false, Action<GO> onBegin = null, Action<GO> onComplete = null)
        {
            if (ticksPerFrame <= 0 && fps > 0)
                ticksPerFrame = Math.Max(1, 60 / fps);
            if (ticksPerFrame <= 0)
                ticksPerFrame = 4;
            if (loops < 0)
                loops = 0;

            var go = create_go(baseIndex, x, y, x, y, 0, 0, scale, 0, 0, BehaviorType.spriteAnim);
            go.loops = loops;
            go.sprite_base_index = baseIndex;
            go.sprite_frame_count = frameCount;
            go.sprite_ticks_per_frame = ticksPerFrame;
            go.sprite_paused = paused;
            go.sprite_persistent = persistent;
            go.sprite_hold_last_frame = holdLastFrame;
            go.sprite_on_begin = onBegin;
            go.sprite_on_complete = onComplete;
            return go;
        }

        /// <summary>
        /// Runs a GO factory and returns its result. If the factory throws, the error is logged and
        /// added to LoadFailures. A hidden placeholder on the firstcard slot, with scale 0, is then
        /// added to background_go and returned, so callers get a GO rather than null. A null func
        /// returns null.
        /// </summary>
        public GO load_safe(string name, Func<GO> func)
        {
            GO go = null;
            try
            {
                go = func?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to load " + name + ": " + ex.Message);
                LoadFailures.Add(name + ": " + ex.Message);
                go = create_go(art_index.firstcard, 0, 0, 0, 0, 0, 0, 0, 0, 0, BehaviorType.noAction);
                go.alpha = 0;
                background_go.Add(go);
            }

            return go;
        }
        /// <summary>
        /// Empties every GO list but leaves the single handle fields, which Reset nulls. The
        /// null-conditionals cover bananaDanceGOs and idleGos, which are null before GOsLoad.
        /// </summary>
        public void GOsReset()
        {
            LoadFailures.Clear();
            background_go?.Clear();
            mouse_goes?.Clear();
            top_most_go?.Clear();
            explosion_GOs?.Clear();
            winner_GOs?.Clear();
            bananaDanceGOs?.Clear();
            idleGos?.AnimationClear();
            otherPlayerHandCount_GOs?.Clear();
            playerName_GOs?.Clear();
            foot_GOs?.Clear();
            heckle_GOs?.Clear();
            cleanIcon_GOs?.Clear();
            dirtyIcon_GOs?.Clear();
            dirtyDot_GOs?.Clear();
            cleanIcon_them_GOs?.Clear();
            dirtyIcon_them_GOs?.Clear();
            dirtyDot_them_GOs?.Clear();
        }
        /// <summary>
        /// Builds every table object. playerName_GOs and foot_GOs are added in relative seat order:
        /// local player, left, top, right. TurnIndicatorUpdate and update_player_card_counts index
        /// them that way. Needs the bitmap list loaded first, because scoreSummaryBitmapIndex and
        /// dalroVelBadgeBitmapIndex are read here.
        /// </summary>
        public void GOsLoad()
        {
            // The table top is the first GO in background_go.
            var go = create_go(art_index.table_top, 0, 0, 0, 0, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.justify = GoJustify.TopLeft;
            background_go.Add(go);

            ///////////deck
            go = create_go(art_index.card_back, DrawXpos, DrawYpos, 432, 315, 0, 0, 1, 0, 0, BehaviorType.noAction);
            // The shoe is a card back on the draw pile; noAction ignores its 432, 315 destination.
            // Clicks call OnDrawFromShoe.
            go.Clicked += (S, E) => { OnDrawFromShoe?.Invoke(); };
            background_go.Add(go);

            ///////////shoe
            shoe_GO = go;
            // Deck count overlay just below the shoe, with the same click action.
            go = create_go(art_index.deck_count, DrawXpos, 615, 432, 315, 0, 0, 1, 0, 0, BehaviorType.noAction);
            go.Clicked += (S, E) => { OnDrawFromShoe?.Invoke(); };
            background_go.Add(go);



            ///////////hand_go shirt_logo
            go = create_go(art_index.logo, 225, 1500, 225, 1005, 0, 6, 0.88f, 0, 0.0005f, BehaviorType.scale);
            // The shirt logo added here rises from y 1500 toward 1005 at 6 px per tick while its
            // scale breathes from 0.88.
            background_go.Add(go);
            // Turn indicator: pulse behavior with speeds 5 and 4 and an alpha step of -0.03.
            go = create_go(art_index.player_indicator, 850, 1000, 850, 1000, 5, 4, 1.0f, 0, -0.03f, BehaviorType.pulse);
            background_go.Add(go);
            go.Clicked += (S, E) => select_all_hand();
            indicator_GO = go;
            // scoreSummary_GO is created between the second and third names; it goes only into
            // background_go, not into playerName_GOs.
            go = create_go(art_index.player1_name, 850, 1000, 850, 1000, 0, 0, 1, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            playerName_GOs.Add(go);
            go = create_go(art_index.player2_name, 170, 230, 170, 230, 0, 0, 1, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            playerName_GOs.Add(go);
            // Shows the summary canvas slot recorded during the bitmap load.
            go = create_go(scoreSummaryBitmapIndex, 1670, 600, 1670, 600, 0, 0, 1, 0, 0, BehaviorType.noAction);
            scoreSummary_GO = go;
            go.justify = GoJustify.TopLeft;
            background_go.Add(go);


            go = create_go(art_index.player3_name, 850, 40, 850, 40, 0, 0, 1, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            playerName_GOs.Add(go);
            go = create_go(art_index.player4_name, 1600, 230, 1600, 230, 0, 0, 1, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            playerName_GOs.Add(go);
            // The round icon drops from y -60 to 40.
            go = create_go(art_index.round_icon, 1500, -60, 1500, 40, 5, 5, 1.0f, 0, 0, BehaviorType.normal);
            background_go.Add(go);
            //Arrow, round indicator
            go = create_go(art_index.arrow, 1325, -170, 1325, 100, 15, 5, 0.8f, 270, 0, BehaviorType.normal);
            // The arrow, rotated 270 degrees, drops from y -170 to 100 at 5 px per tick;
            // display_round later sets its xdest.
            background_go.Add(go);
            round_GO = go;

            // Local foot pile at scale 0.8; clicking it calls mom_mode.
            go = create_go(art_index.card_back, 620, 1010, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            foot_GOs.Add(go);
            go.Clicked += (S, E) => { mom_mode(); };

            ///////////hand_go indicators
            go = create_go(art_index.card_back, 220, 324, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            // Foot piles for the other three seats follow, completing the four in foot_GOs.
            background_go.Add(go);
            foot_GOs.Add(go);

            go = create_go(art_index.card_back, 1102, 64, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            foot_GOs.Add(go);

            go = create_go(art_index.card_back, 1632, 326, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            foot_GOs.Add(go);

            // Three more backs near those seats belong to no handle list. The overlays on slots
            // 82, 84 and 86 below are placed 28 px lower than them.
            go = create_go(art_index.card_back, 116, 324, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            go = create_go(art_index.card_back, 1006, 64, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);

            go = create_go(art_index.card_back, 1529, 326, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            // Cleared again before refilling, so the count is exactly three when validated.
            otherPlayerHandCount_GOs.Clear();
            go = create_go(82, 116, 352, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            otherPlayerHandCount_GOs.Add(go);
            go = create_go(84, 1006, 92, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            otherPlayerHandCount_GOs.Add(go);
            go = create_go(86, 1529, 354, 432, 315, 0, 0, 0.8f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            otherPlayerHandCount_GOs.Add(go);

            ///////////////rules
            go = create_go(art_index.rules_screen, 2300, 330, 2092, 330, 20, 0, 1, 0, 0, BehaviorType.scoreboard);
            // Both panels start off screen to the right, at 2300 and 2200, and slide to 2092 at 20
            // px per tick under the scoreboard behavior.
            rules_GO = go;
            top_most_go.Add(go);
            go.Clicked += (S, E) => { toggle_rules(); };

            ////////////scoreboard
            go = create_go(art_index.scoreboard, 2200, 450, 2092, 450, 20, 0, 1, 0, 0, BehaviorType.scoreboard);
            scoreboard_GO = go;
            top_most_go.Add(go);
            go.Clicked += (S, E) => toggle_scoreboard();

            // This GO and the badge drop from y -160 to 65 at 6 px per tick; clicking this one
            // toggles the credits.
            go = create_go(art_index.banana_dev, 350, -160, 450, 65, 0, 6, 0.7f, 0, 0);
            obtenexLogo_GO = go;
            go.Clicked += (S, E) => credits_clicked();
            background_go.Add(go);

            go = create_go(dalroVelBadgeBitmapIndex, 540, -160, 540, 65, 0, 6, 0.5f, 0, 0);
            background_go.Add(go);

            ///settings////gear
            go = create_go(art_index.gear, 1820, 55, 1820, 55, 0, 0, 1, 0, 0, BehaviorType.noAction);
            // Gear and undo clicks forward to OnGearClicked and OnUndoClicked.
            background_go.Add(go);
            go.Clicked += (S, E) => { OnGearClicked?.Invoke(); };

            go = create_go(art_index.undo, 500, 1010, 500, 1010, 0, 0, 1f, 0, 0, BehaviorType.noAction);
            background_go.Add(go);
            go.Clicked += (S, E) => { OnUndoClicked?.Invoke(); };

            create_dirty_dot_goes();
            create_book_status_goes();
            // Ring flash at scale 40, hidden, with timer 0, so the flash behavior leaves it idle
            // until a timer is set.
            go = create_go(art_index.ring_flash, 970, 550, 970, 550, 0, 0, 40, 0, 0, BehaviorType.flash);
            go.timer = 0;
            go.alpha = 0.0f;
            flash_GO = go;
            top_most_go.Add(go);
            go = create_go(art_index.mouse_hand, 600, 985, 600, 985, 0, 0, 0.8f, 0, 0, BehaviorType.mouse);
            go.justify = GoJustify.TopLeft;
            go.alpha = 0.0f;
            mouse_goes.Add(go);

            //player clicked goes
            go = create_go(art_index.Player_clicked, 850, 60, 850, 60, 0, 0, 0.8f, 0, 0, BehaviorType.scale_out);
            // Three click markers at scale 0.8 under scale_out, which hide themselves after about
            // 16 ticks.
            background_go.Add(go);
            go = create_go(art_index.Player_clicked, 170, 250, 600, 60, 0, 0, 0.8f, 0, 0, BehaviorType.scale_out);
            background_go.Add(go);
            go = create_go(art_index.Player_clicked, 1575, 250, 1600, 300, 0, 0, 0.8f, 0, 0, BehaviorType.scale_out);
            background_go.Add(go);

            //heckles
            go = create_go(art_index.heckle, 1030, 925, 1300, 925, 0, 3, 1, 0, 0, BehaviorType.heckle);
            // The heckles start hidden. Timer 0 makes the heckle behavior hide them again on the
            // first tick and then count into negative values.
            go.justify = GoJustify.TopLeft;
            go.alpha = 0.0f;
            go.timer = 0;
            background_go.Add(go);
            heckle_GOs.Add(go);
            go = create_go(art_index.heckle2, 1030, 960, 1300, 960, 0, 3, 1, 0, 0, BehaviorType.heckle);
            go.justify = GoJustify.TopLeft;
            go.alpha = 0.0f;
            go.timer = 0;
            background_go.Add(go);
            heckle_GOs.Add(go);
            go = create_go(art_index.heckle3, 1030, 995, 1300, 995, 0, 3, 1, 0, 0, BehaviorType.heckle);
            go.justify = GoJustify.TopLeft;
            go.alpha = 0.0f;
            go.timer = 0;
            background_go.Add(go);
            heckle_GOs.Add(go);
            // The sprite GOs below are created inside load_safe, which turns a failing factory
            // into a hidden placeholder.
            ValidateBackgroundHandleLists();

            // The winner frames are loaded once and shared by both winner GOs. Each plays twice
            // (loops 2) and then holds the last frame.
            var animSheet = LoadSpriteSheet(@"Art\SpritSheets\BananaWinner_spritesheet.png");
            winner_GOs.Clear();
            for (var i = 2; i > 0; i--)
            {
                go = load_safe("[SpriteSheet] winner animation", () =>
                {
                    go = create_PlayableSpriteAnimation(
                            animSheet.startIndex, animSheet.sheet.Frames.Count,
                            100, 100, 1.3f, 2, 0, 10, paused: true, persistent: false, holdLastFrame: true);
                    go.justify = GoJustify.CenterMiddle;
                    go.alpha = 0;
                    return go;
                });
                winner_GOs.Add(go);
                top_most_go.Add(go);
            }

            explosion_GOs.Clear();
            // Each of the three explosions loads its own copy of the sheet. 120 fps gives one tick
            // per frame, and loops 1 gives a single play.
            for (var i = 3; i > 0; i--)
            {
                go = load_safe("[SpriteSheet] explosion animation", () =>
                {
                    go = create_PlayableSpriteAnimation(
                        @"Art\SpritSheets\Explosion2_spritesheet.png",
                        100, 100, 1f, 1, 0, 120, paused: true);
                    go.justify = GoJustify.CenterMiddle;
                    go.alpha = 0;
                    go.timer = 0;
                    return go;
                });
                background_go.Add(go);
                explosion_GOs.Add(go);
            }

            // The dancer is visible and persistent. After one play it rewinds to its first frame
            // and pauses, and its completion callback calls AnimationReset on dancer_GO.
            go = load_safe("[SpriteSheet] dancing banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\BananaDancing2_spritesheet.png",
                    1480, 507, 1f, 1, 0, 10, true, true, false, onBegin: null, onComplete: go => dancer_GO.AnimationReset());
                go.justify = GoJustify.TopLeft;
                go.alpha = 1;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            dancer_GO = go;
            // Mooning banana: hidden and paused, and holds its last frame after one play.
            go = load_safe("[SpriteSheet] mooning banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\BananaDancing_Moon_spritesheet.png",
                    1480, 507, 1f, 1, 0, 10, paused: true, holdLastFrame: true);
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            mooner_GO = go;

            // Each idle animation starts hidden and paused. After one play the behavior hides it,
            // and the callback calls AnimationHide on the field holding it.
            go = load_safe(@"[SpriteSheet] idle banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_spritesheet.png",
                    1480, 507, 1f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_GO.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_GO = go;

            go = load_safe(@"[SpriteSheet] idle bubble banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_bubble_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_bubble_GO.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_bubble_GO = go;

            go = load_safe(@"[SpriteSheet] idle wave banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_wave_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_wave_GO.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_wave_GO = go;

            go = load_safe(@"[SpriteSheet] idle card drop banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_CardDrop_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_CardDrop.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_CardDrop = go;

            go = load_safe(@"[SpriteSheet] idle Glasses banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_Glasses_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_Glasses.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_Glasses = go;

            go = load_safe(@"[SpriteSheet] idle Hand and Foot banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_HandAndFoot_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_HandAndFoot.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_HandAndFoot = go;

            go = load_safe(@"[SpriteSheet] idle Shuffle banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_Shuffle_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_Shuffle.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_Shuffle = go;

            go = load_safe(@"[SpriteSheet] idle Sleep banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_Sleep_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_Sleep.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_Sleep = go;

            go = load_safe(@"[SpriteSheet] idle Stretch banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\Banana_Idle_Stretch_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => idle_Stretch.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            idle_Stretch = go;

            // The excited and disgust score animations are set up like the idle ones and feed
            // banana_scoreGos.
            go = load_safe(@"[SpriteSheet] idle Stretch banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\banana_score_excited_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => banana_score_excitedGO.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            banana_score_excitedGO = go;

            go = load_safe(@"[SpriteSheet] idle Stretch banana", () =>
            {
                go = create_PlayableSpriteAnimation(
                    @"Art\SpritSheets\banana_score_disgust_spritesheet.png",
                    1480, 507, 0.98f, 1, 0, 10, true, false, false, onBegin: null, onComplete: go => banana_score_disgustGO.AnimationHide());
                go.justify = GoJustify.TopLeft;
                go.alpha = 0;
                go.timer = 0;
                background_go.Add(go);
                return go;
            });
            banana_score_disgustGO = go;


            // The credits start hidden at scale 0, with movement toward (360, 50); clicking them
            // calls credits_clicked.
            go = create_go(art_index.credits, 0, 0, 360, 50, 18, 12, 0, 0, 0, BehaviorType.credit);
            credits_GO = go;
            go.justify = GoJustify.TopLeft;
            go.alpha = 0.0f;
            go.Clicked += (S, E) => credits_clicked();
            top_most_go.Add(go);
            // elvis_GO starts at scale 0 with angle_speed 0, so the credit behavior leaves it
            // unseen until its growth rate is set.
            go = create_go(art_index.elvis_left, 900, 500, 900, 500, 0, 0, 0, 0, 0, BehaviorType.credit);
            elvis_GO = go;
            top_most_go.Add(go);

            // Connection icon, hidden until update_signal_r_status sets its alpha.
            go = create_go(art_index.connection, 40, 50, 100, 100, 0, 0, 0.6f, 0, 0, BehaviorType.noAction);
            go.alpha = 0.0f;
            connection_GO = go;
            background_go.Add(go);
            go = create_go(art_index.Player_clicked, 100, 100, 100, 100, 0, 0, 1.0f, 0, 0, BehaviorType.noAction);
            go.justify = GoJustify.TopLeft;
            go.alpha = 0.0f;
            go.timer = 0;
            background_go.Add(go);

            // IsWinning is static, so this closure over _state replaces any earlier one. Even
            // seats belong to Team1, so player 2 counts as winning when Team1's grand total is at
            // least Team2's. Ties therefore count as winning, and so does having no table.
            AnimResolverWinLose.IsWinning = () =>
            {
                var table = _state.mytable;
                if (table == null) return true;
                if (_state.player_num % 2 == 0)
                    return table.Team1.Grand_total >= table.Team2.Grand_total;
                else
                    return table.Team2.Grand_total >= table.Team1.Grand_total;
            };

            // The resolvers are built last because they take the GO fields assigned above. Any
            // animation that failed to load is represented by load_safe's placeholder.
            banana_scoreGos = new AnimResolverWinLose(banana_score_excitedGO, banana_score_disgustGO);
            idleGos = new AnimResolverRandom(new IAnimationResolver[]{
                    idle_GO, idle_bubble_GO, idle_wave_GO, idle_CardDrop,
                    idle_Glasses, idle_HandAndFoot, idle_Shuffle, idle_Sleep,
                    idle_Stretch, banana_scoreGos});
            bananaDanceGOs = new List<GO> { dancer_GO, mooner_GO };

        }

        #endregion




    }
}
