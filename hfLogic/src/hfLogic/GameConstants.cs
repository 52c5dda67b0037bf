namespace hfLogic;

using HandAndFoot.GameCore;

/// <summary>Game-wide constants for art, layout, rules and scoring.</summary>
public static class GameConstants
{
    // =========================================================================
    // Nested types
    // =========================================================================

    /// <summary>Artwork object IDs (graphics.object_id values and image_num indices).</summary>
    public static class Art
    {
        public const int CleanMeld = 60;
        public const int DirtyMeld = 61;
        public const int Redeal = 62;
        public const int TableTop = 63;
        public const int Logo = 64;
        public const int Arrow = 65;
        public const int Pts50 = 66;
        public const int Pts100 = 67;
        public const int Pts150 = 68;
        public const int Pts200 = 69;
        public const int HelpButton = 70;
        public const int PlayerName1 = 71;
        public const int PlayerName2 = 72;
        public const int PlayerName3 = 73;
        public const int PlayerName4 = 74;
        public const int PlayerIndicator = 75;
        public const int Scoreboard = 76;
        public const int RulesScreen = 77;
        public const int RoundIcons = 78;
        public const int DeckCount = 79;
        public const int PlayerHandCountSelf = 80;
        public const int PlayerHandCountLeft = 82;
        public const int PlayerHandCountTop = 84;
        public const int PlayerHandCountRight = 86;
        /// <summary>
        /// Shares the value 57 with art_index.joker_red.
        /// </summary>
        public const int RedJoker = 57; // first face-up red joker (art_joker_off + 56)
    }

    /// <summary>Cards.png spritesheet geometry.</summary>
    public static class CardSprite
    {
        public const int Width = 79;
        public const int Height = 123;
        public const int Columns = 13;
        public const int Rows = 4;
        public const int BackRow = 4;   // backing styles live at row y=4; step through x
        public const int BackCount = 8; // 8 backing styles in that row
    }

    /// <summary>Layout offset constants (scattered across card_pos, get_src_rect, etc.).</summary>
    public static class Layout
    {
        /// <summary>
        /// Art ids 60 to 79 here match the art_index entries with the same names, so changing one
        /// value means changing the other.
        /// </summary>
        public const int MeldSpacing = 100; // meld_x = (val × val) * 100
        public const int MeldCenterOffX = 44; // width/2, X offset to center art
        public const int MeldHeight = 274;
        /// <summary>
        /// 79 + 2×4.5 = 88.
        /// </summary>
        public const int MeldClickW = 88;  // width(79) + 2×4.5 margin
        public const int MeldClickH = 274;
        /// <summary>
        /// 79 + 2×9 = 97.
        /// </summary>
        public const int DiscardClickW = 97;  // width(79) + 2×9 margin
        /// <summary>
        /// 123 + 2×11 = 146.
        /// </summary>
        public const int DiscardClickH = 146; // height(123) + 2×11 margin
        public const int RoundXPos = 1325;
        public const int RoundStepX = 115;  // horizontal spacing between round indicator icons
    }

    public static class Rules
    {
        public const int PlayerCount = GameRules.SeatCount;
        public const int CardsPerDeal = GameRules.CardsPerDeal;
        public const int HandSize = GameRules.HandSize;
        public const int FootSize = GameRules.FootSize;
        public const int MeldMinimum = 3;
        /// <summary>
        /// A clean book is worth CleanBookBonus (500) and a dirty one DirtyBookBonus (300); the
        /// upsync multiplies book counts by these values.
        /// </summary>
        public const int BookSize = 7;          // cards needed for a meld to go clean
        public const int MeldSlotCount = 12;          // one slot per meldable rank
        /// <summary>
        /// 5 decks of 52 cards plus 2 jokers each make 270 cards, the value of
        /// GameRules.DeckCountFull.
        /// </summary>
        public const int DeckCount = 5;
        public const int CardsPerDeck = 52;
        public const int JokersPerDeck = 2;
        public const int DeckLeftAfterDeal = GameRules.DeckLeftAfterDeal;
        public const int DrawFromDeck = 2;           // cards drawn at round start (players) or start of each turn
        public const int DrawFromDeckFoot = 3;           // cards drawn at beginning of foot round (round 4)
        public const int RoundsPerGame = GameRules.RoundsPerGame;
        public const int SortOrderJoker = 1;          // sort value assigned to every joker
        public const int SortOrderMin = 8;          // sort value of the lowest rank (Three)
        public const int SortOrderMax = 59;         // sort value of the highest rank (Ace)
    }

    /// <summary>
    /// 12 meld slots, one per meldable rank.
    /// </summary>
    public static class MeldSlot
    {
        /// <summary>
        /// Slot indices run from 0 to 11, which is MeldSlotCount minus one.
        /// </summary>
        public const int Red3s  =  0;
        public const int Fours  =  1;
        public const int Fives  =  2;
        public const int Sixes  =  3;
        public const int Sevens =  4;
        public const int Eights =  5;
        public const int Nines  =  6;
        public const int Tens   =  7;
        public const int Jacks  =  8;
        public const int Queens =  9;
        public const int Kings  = 10;
        public const int Aces   = 11;

        public const int FirstMeldable = Fours;     // lowest slot a round can be entered with
    }

    /// <summary>
    /// Per-round meld entry threshold.
    /// Standard mode: Round0=50, Step=50
    /// Alternate mode: Round0=30, Step=30
    /// </summary>
    public static class MeldThreshold
    {
        /// <summary>
        /// By the rule in the summary, round n needs Round0 + n×Step: in standard mode, round 2
        /// needs 50 + 2×50 = 150.
        /// </summary>
        public const int Standard_Round0 = 50;
        public const int Standard_Step = 50;
        public const int Alternate_Round0 = 30;
        public const int Alternate_Step = 30;
    }

    /// <summary>Hand display size thresholds, scales and card spacing.</summary>
    public static class HandDisplay
    {
        public const int SmallMax = 20;
        public const float SmallScale = 1.10f;
        /// <summary>
        /// Layout tiers: up to 20 cards use the small settings, up to 52 the medium settings, and
        /// larger hands the large settings.
        /// </summary>
        public const int SmallSpacing = 88;
        public const int MediumMax = 52;
        public const float MediumScale = 0.85f;
        public const int MediumSpacing = 68;
        public const int MediumRow2Start = 26;
        public const float LargeScale = 0.60f;
        public const int LargeSpacing = 50;
        public const int LargeRow1Max = 35;
        public const int LargeRow2Max = 70;
    }

    /// <summary>Points per card and book bonuses.</summary>
    public static class Score
    {
        public const int JokerPoints = 50;
        public const int AcePoints = 20;
        public const int DeucePoints = 20;
        public const int Red3Points = 100;   // red 3 bonus (additional to base)
        public const int Black3Points = 100;   // natural black 3
        /// <summary>
        /// Black3Points500 is 400 more than Black3Points, as its comment states.
        /// </summary>
        public const int Black3Points500 = 500;   // natural black 3 (+400 = 500 total)
        public const int LowRankPoints = 5;     // 4, 5, 6, 7
        public const int HighRankPoints = 10;    // 8, 9, 10, A
        public const int CleanBookBonus = 500;
        public const int DirtyBookBonus = 300;
        public const int AllRed3sJackpot = 5000;  // any team, any time
    }
}
