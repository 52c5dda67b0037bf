using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace hfLogic;

/// <summary>
/// The value sets which point of the text rectangle sits on the given x-y point.
/// </summary>
public enum GoJustify
// this is text justification relative to the x-y point for the rectangle
{
    CenterMiddle =0, 
    TopLeft = 1,
    CenterLeft = 2,
    CenterRight = 3,
    TopMiddle = 4,
    TopRight = 5,
    BottomLeft = 6,
    BottomMiddle = 7,
    BottomRight = 8,
}

/// <summary>
/// Each resolver also enumerates further resolvers, so walking one can visit a whole tree of them.
/// </summary>
public interface IAnimationResolver : IEnumerable<IAnimationResolver>
{
    GO AnimationResolved { get; }
    void AnimationClear();
}

/// <summary>
/// The enum has duplicate values: draw and discard are both 2, deal and heckle both 3, and beep and
/// selectcard both 6. Converting such a value back to snd can give either name, so any switch on
/// these values has to treat the pairs as equal.
/// </summary>
public enum snd
{
    illegal = 0, 
    deal = 3,
    draw = 2,
    meld = 5,
    beep = 6,
    discard = 2,
    selectcard = 6,
    heckle = 3,
    ring = 7,
    msgSend = 8, 
    msgRecieve = 9,
    roundover = 10,
    gameover = 11,
    letsplay = 12,
    makeclean = 13,
    makedirty = 14,
    /// <summary>
    /// Numbered after the existing entries so the values already in use do not shift.
    /// </summary>
    discard_failed = 15, // added so as not to disrup others.
    clap = 16,
    turn = 17,

}

/// <summary>Art indices into the bitmap list.</summary>
public enum art_index
{
    firstcard       = 0,
    special_cards   = 52,
    card_back       = 55,
    joker_red       = 57,
    joker_black     = 58,
    black_mask      = 59,
    clean_meld      = 60,
    dirty_meld      = 61,
    redeal          = 62,
    table_top       = 63,
    logo            = 64,
    arrow           = 65,
    pts_50          = 66,
    pts_100         = 67,
    pts_150         = 68,
    pts_200         = 69,
    help_button     = 70,
    player1_name    = 71,
    player2_name    = 72,
    player3_name    = 73,
    player4_name    = 74,
    player_indicator = 75,
    scoreboard      = 76,
    rules_screen    = 77,
    round_icon      = 78,
    deck_count      = 79,
    /// <summary>
    /// The values jump from 79 to 89, and later from 111 to 232 and from 232 to 533. The indices
    /// between them hold other bitmaps, such as the player hand-count art at 80–86, so a new entry
    /// needs a free slot.
    /// </summary>
    round_over_box       = 89,
    round_over_text      = 90,
    game_over_text       = 91,
    banana_dev          = 92,
    gear                = 97,
    undo                = 98,
    mouse_hand          = 99,
    Player_clicked      = 100,
    heckle              = 101,
    heckle2             = 102,
    heckle3             = 103,
    credits             = 104,
    dirty_dot           = 105,
    ring_flash          = 106,
    elvis_left          = 107,
    connection          = 108,
    firework            = 109,
    winner              = 110,
    dancer_book         = 111,
    dancer_game_over    = 232,
    dancer_moon         = 533
}

/// <summary>Animation behavior of a game object.</summary>
public enum BehaviorType
{
    normal = 0,
    bounce = 1,
    wobble = 2,
    dynamic = 3,
    scale = 4,
    noAction = 5,
    draw_button = 6,
    redeal_button = 7,
    pulse = 8,     // Used for the animation on the table top.
    scoreboard = 9,
    mouse = 10,
    just_dealt = 11,// can be clicked after being dealt before counters incremented
    scale_out = 12,
    heckle = 13,
    dance = 14,
    dance2 = 15,
    credit = 16,
    flash = 17,
    boom = 18,
    spriteAnim = 19,
}

public enum JokerType
{
    None,
    Red,
    Black
}

// Canonical definitions live in HandAndFoot.GameCore; mirrored here so existing `hfLogic.Suit` / `hfLogic.Rank` usages keep resolving.
public enum Rank
{
    /// <summary>
    /// Each value is tied to CardRank, so changing a CardRank value also changes this Rank.
    /// </summary>
    Joker = (int)HandAndFoot.GameCore.CardRank.Joker,
    Two = (int)HandAndFoot.GameCore.CardRank.Two,
    Three = (int)HandAndFoot.GameCore.CardRank.Three,
    Four = (int)HandAndFoot.GameCore.CardRank.Four,
    Five = (int)HandAndFoot.GameCore.CardRank.Five,
    Six = (int)HandAndFoot.GameCore.CardRank.Six,
    Seven = (int)HandAndFoot.GameCore.CardRank.Seven,
    Eight = (int)HandAndFoot.GameCore.CardRank.Eight,
    Nine = (int)HandAndFoot.GameCore.CardRank.Nine,
    Ten = (int)HandAndFoot.GameCore.CardRank.Ten,
    Jack = (int)HandAndFoot.GameCore.CardRank.Jack,
    Queen = (int)HandAndFoot.GameCore.CardRank.Queen,
    King = (int)HandAndFoot.GameCore.CardRank.King,
    Ace = (int)HandAndFoot.GameCore.CardRank.Ace,
    /// <summary>
    /// 15 and 16 sit above Ace (14), so they fall outside the range that CardRank defines.
    /// </summary>
    Red_back  = 15,
    Blue_back = 16,
}

public enum Suit 
{
    /// <summary>
    /// Tied to CardSuit values, so the order Clubs, Diamonds, Hearts, Spades, None must stay the
    /// same in both enums.
    /// </summary>
    Clubs = (int)HandAndFoot.GameCore.CardSuit.Clubs,
    Diamonds = (int)HandAndFoot.GameCore.CardSuit.Diamonds,
    Hearts = (int)HandAndFoot.GameCore.CardSuit.Hearts,
    Spades = (int)HandAndFoot.GameCore.CardSuit.Spades,
    None = (int)HandAndFoot.GameCore.CardSuit.None,
}

// ---------------------------------------------------------------------------
// IGameLogic
// ---------------------------------------------------------------------------
public interface IGameLogic : IDisposable
{
    // --- Data members (implemented by GameStateManager) -----------------------

    // WPF Event EventHandler variables for hosting a dependancy property.
    event EventHandler<Core.ExceptionEventArgs> Error;
    event EventHandler<Core.MsgEventArgs> Message;
    event EventHandler math_changed;
    event EventHandler ScoreChanged;
    /// <summary>
    /// Raised from a background thread, so handlers have to marshal onto the UI thread themselves.
    /// </summary>
    event EventHandler toggle_settings;   // background thread → UI thread settings sheet toggle

    // The game data and communications
    Models.TableHandAndFoot mytable { get; set; }
    int player_num { get; set; }
    float dpi { get; set; }

    // The user settings

    string background_style { get; set; }
    bool ai_mode { get; set; }
    bool diagnostic_mode { get; set; }
    bool pecking { get; set; }
    bool pecking2 { get; set; }
    string mydisplay_name { get; set; }
    System.Drawing.Color textColor { get; set; }
    Guid pid { get; set; }
    int math_value { get; set; }
    int card_back_style { get; set; }
    bool reload_graphics { get; set; }

    /// <summary>Advance the game animation — called once per tick by GameLoop.
    /// Runs all behaviors and re-sorts the draw list when anything moved.</summary>
    void BehaviorsTick();
    /// <summary>Sort gameObjects into Layers + create LayerHits lazily if absent.
    /// Called by the renderer at the start of each frame.</summary>
    void LayersInit();

    // Object lists used by render/update threads
    List<GO> gameObjects { get; }
    List<GO> my_hand_go { get; }
    List<GO> my_foot_go { get; }
    List<GO> background_go { get; }
    List<GO>[] melds_go { get; }
    List<GO>[] them_melds_go { get; }
    List<GO> discard_go { get; }
    List<GO> end_of_round_go { get; }
    List<GO> top_most_go { get; }
    List<GO> mouse_goes { get; }
    List<List<GO>> Layers { get; }     // sorted-by-val view of gameObjects, rebuilt by LayersInit

    // actual art bitmaps and their ids
    List<System.Drawing.Bitmap> bitmap_list { get; }  // indexed by art_index constants
    /// <summary>
    /// The render thread drains this list; writers should take _lock_bitmaps, the lock meant for
    /// bitmap state.
    /// </summary>
    List<int> replacement_bitmaps { get; }  // art object_ids changed by card-front / back-style changes; render thread drains
    /// <summary>
    /// Shared between threads; access goes through _lock_sound_que, as QueueSound does.
    /// </summary>
    List<snd> sound_que { get; }
    Core.AsyncLock RenderLock { get; }
    object _lock_bitmaps { get; }
    object _lock_sound_que { get; }
    // ------------------------------------------------------------------
    // Async game methods (previously event handlers, now direct calls)
    // ------------------------------------------------------------------

    Task glogic_load();

    Task GameReady();

    /// <summary>A player has rejoined mid-game. Own-client or peer — reconciles based on who rejoined.</summary>
    Task RejoinGameAsync();

    /// <summary>Update object names with current player names.</summary>
    void refresh_player_names();

    /// <summary>Notify game-object layer that it's another player's turn.</summary>
    Task turn_change(int Current_turn);
    /// <summary>Deal a new round.</summary>
    Task deal_a_round();

    /// <summary>Called by the controller in response to a pecking message.</summary>
    void player_clicking(int who_is_pecking);

    /// <summary>See a chat message from another player's display name.</summary>
    Task show_chat(string who_sent, string msg);

    /// <summary>Handles a sound alert message (snd enum indexed by pnum's data).</summary>
    void SoundHandler(int my_int, int pnum);
    /// <summary>Poll server for round votes until transitioning to the next round or deal.</summary>
    Task VoteRoundHandlerAsync(int pnum);
    void elvis_left(string str);

    /// <summary>Handles a mouse click, using hit detection to route it.</summary>
    Task mouse_was_clicked(System.Drawing.Point mouse_pt);

    /// <summary>Adds the selected cards to the given meld.</summary>
    Task add_to_a_meld(int meld_index);

    /// <summary>The redeal / propose-deal button was clicked.</summary>
    Task button_redeal_Click(bool anybody = false, bool endround = false);

    // ------------------------------------------------------------------
    // Partial methods implemented by WPF (glogic_2 partial class)
    // Game-thread callers must use UIInvoker.Run(...) to reach these.
    // ------------------------------------------------------------------
    /// <summary>Notify the UI layer that the go-objects list has changed.</summary>
    void update_go_list(IEnumerable<GO> go_list);

    /// <summary>Give the UI a bitmap to render along with score art.</summary>
    void update_score_bmp(System.Drawing.Bitmap overlay);

    void update_score_summary_bmp(System.Drawing.Bitmap overlay); // WPF rebuilds End-of-Round-Summary bitmap natively from FormattedText list.

    /// <summary>Backbone connection-indicator state. ≤0 false, >0 true.</summary>
    void update_signal_r_status(float state);

    /// <summary>Reskin the cards when the user toggles card-front style (num = which front).</summary>
    void change_cardfronts(int frontstyle);

    /// <summary>Reskin the cards when the user toggles card-back style.</summary>
    void change_cardback(int backstyle);

    /// <summary>Theme-toggle switch — reload card / joker / felt backings from Resources.</summary>
    void background_style_changed();

    /// <summary>User clicked "Show score" on the rules screen — emit the totals bitmap.</summary>
    void total_all_points();

    /// <summary>Enqueue a snd onto sound_que under lock. Nested in glogic_2 because sound/media is UI-thread owned.</summary>
    void QueueSound(snd sound);

    /// <summary>Called once at round setup. Emits one animation control str for each card.</summary>
    void set_my_hand_go_dest();

    // sort and returns a local THREE-state variable. Changing the global tristate to become a three-variable to
    // enable card sorting...and keeping the 2-state to determine what it is to do with the cards.
    // Represents 2 of  the 3 sort states.  Use my_hand_sorstate for unsorted.
    // when the on_the_deal bool is true, the object is added to the gameObjects lists.
    List<GO> sort_cards(List<GO> cards); // this draws the hands in order based upon sortstate.


    // Service requests — pull from the player's shoe or shuffle in a new hand.

    /// <summary>Provide the first N cards left in the deck (most-dealt order).</summary>
    Task<(List<int> cards, int index)> GetCards(int need);

    /// <summary>Look up the table's player for a player number.</summary>
    Models.Player player_num_to_player_table(int num);

    /// <summary>Enqueue client→server card sync (shoe pull or hand-refresh during round 0) on the shared task queue.</summary>
    Task draw_from_shoe();

}
