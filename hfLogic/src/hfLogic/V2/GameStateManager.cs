/*
 * Keeps the local seat's view of a hand-and-foot table: seat and player identity, round and turn
 * fields, score tallies, cards as game objects, undo items and locks. Seats 0 and 2 belong to
 * Team1 and seats 1 and 3 to Team2. Helpers map seats to Player and Team rows, check wild-card
 * limits, classify books and price cards. total_all_points writes meld, book and red-three values
 * into the table's Team and Player rows. RoundScoresCalculate then records the round and rebuilds
 * grand totals, and ScoreChanged is raised afterwards. Reset returns everything to initial values,
 * while ResetForNewRound clears cards and per-round values but keeps the table and round number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Web;
using Core;
using Models;

namespace hfLogic.V2
{
    public class GameStateManager
    {
        // ---- Players ----
        public TableHandAndFoot? mytable { get; set; }
        public int player_num { get; set; }
        public Guid pid { get; set; }
        public string? mydisplay_name { get; set; }
        public int currentTurnPlayer { get; set; }

        // ---- Game state ----
        public int round_num { get; set; } = -1;
        public bool isInFoot { get; set; }
        public bool ai_mode { get; set; }
        public int votes_for_next_round { get; set; }
        public int minimumMeldPoints { get; set; } = 50;
        public int lastPlayedHandNumber { get; set; } = -1;
        public bool lastTurnWasMine { get; set; }

        // ---- Score values ----
        public int my_hand_value { get; set; }
        public int my_foot_value { get; set; }
        public int dirty_value { get; set; }
        public int clean_value { get; set; }
        public int them_dirty_value { get; set; }
        public int them_clean_value { get; set; }
        public int meldCardPoints { get; set; }
        public int red_3_value { get; set; }
        public int them_red_3_value { get; set; }
        public int math_value { get; set; }
        public int natural_books { get; set; }
        public int unnatural_books { get; set; }
        public int them_natural_books { get; set; }
        public int them_unnatural_books { get; set; }

        // ---- Events ----
        public event EventHandler? ScoreChanged;
        protected virtual void OnScoreChanged(EventArgs e)
            => ScoreChanged?.Invoke(this, e);

        public event EventHandler? math_changed;
        protected virtual void OnMathChanged(EventArgs e)
            => math_changed?.Invoke(this, e);

        // ---- Card collections ----
        public List<GO> my_hand_go { get; set; } = new List<GO>();
        public List<GO> my_foot_go { get; set; } = new List<GO>();
        /// <summary>
        /// Index 0 is priced by total_all_points at 100 per card as red threes. Indices 1–11 are
        /// the meld slots that the book, meld-points and return-to-hand loops walk.
        /// </summary>
        public List<GO>[] melds_go { get; set; } = new List<GO>[12];
        public List<GO>[] them_melds_go { get; set; } = new List<GO>[12];
        public List<GO> discard_go { get; } = new List<GO>();
        public List<GO> end_of_round_go { get; } = new List<GO>();

        // ---- Undo ----
        public List<undo> undo_items { get; } = new List<undo>();

        // ---- Concurrency ----
        public readonly SemaphoreSlim _turnGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The semaphore admits one holder at a time.
        /// </summary>
        public readonly AsyncLock RenderLock = new AsyncLock();

        // ---- Meld ranks ----
        public List<int> meld_ranks { get; } = new List<int>();

        /// <summary>
        /// Fills every meld slot so no index is ever null. Reset and ResetForNewRound only clear
        /// these lists and never replace them, so shared references stay valid.
        /// </summary>
        public GameStateManager()
        {
            for (int i = 0; i < 12; i++)
            {
                melds_go[i] = new List<GO>();
                them_melds_go[i] = new List<GO>();
            }
        }

        // ---- Player helpers ----
        public int TeamNumFor(int pnum)
            => pnum == 0 || pnum == 2 ? 1 : 2;

        public Team TeamForPlayer(int p_num)
            => p_num == 0 || p_num == 2 ? mytable!.Team1 : mytable!.Team2;

        /// <summary>
        /// Seats alternate between teams around the table: 0 → Team1.Player1, 1 → Team2.Player1, 2
        /// → Team1.Player2, 3 → Team2.Player2. Other numbers give null, and mytable must already be
        /// set.
        /// </summary>
        public Player? player_num_to_player_table(int num) => num switch
        {
            0 => mytable!.Team1.Player1,
            1 => mytable!.Team2.Player1,
            2 => mytable!.Team1.Player2,
            3 => mytable!.Team2.Player2,
            _ => null
        };

        public Player? TeammateForPlayer(int num) => num switch
        {
            0 => mytable!.Team1.Player2,
            1 => mytable!.Team2.Player2,
            2 => mytable!.Team1.Player1,
            3 => mytable!.Team2.Player1,
            _ => null
        };

        // ---- Card helpers ----
        public List<GO> sort_cards(List<GO> cards)
        {
            // OrderBy is stable, so cards with equal Sort_order keep their relative order. The
            // result is copied back into the same list and that list is returned, so other
            // references to it see the sorted cards.
            var sorted = cards.OrderBy(g => g.card!.Sort_order).ToList();
            cards.Clear();
            cards.AddRange(sorted);
            return cards;
        }

        public bool MeldContainsWilds(List<GO> meld)
        {
            for (int i = 0; i < meld.Count; i++)
                if (meld[i].card!.Rank == Rank.Two ||
                    meld[i].card!.Rank == Rank.Joker)
                    return true;
            return false;
        }

        /// <summary>
        /// Adding a wild is refused when wilds + 1 &gt;= natural cards. For example, 2 naturals + 1
        /// wild gives 2 &gt;= 2 and is refused, while 3 naturals + 1 wild gives 2 &gt;= 3, which is
        /// false, so it is allowed. A wild can never start an empty meld, and adding a non-wild is
        /// always allowed.
        /// </summary>
        public bool CanAddWildToMeld(List<GO> meld, Rank r)
        {
            int wilds = 0, others = 0;
            for (int i = 0; i < meld.Count; i++)
            {
                if (meld[i].card!.Rank == Rank.Two ||
                    meld[i].card!.Rank == Rank.Joker)
                    wilds++;
                else
                    others++;
            }
            bool addingWild = r == Rank.Two || r == Rank.Joker;
            if (addingWild && wilds + 1 >= others) return false;
            return true;
        }

        public void IncompleteMeldsReturnToHand()
        {
            for (int i = 1; i < 12; i++)
            {
                // Only melds of 1 or 2 cards are returned; index 0 is skipped.
                if (melds_go[i].Count == 0 || melds_go[i].Count >= 3) continue;
                // The loop walks backwards so RemoveAt never shifts a card that has not been
                // visited yet.
                for (int j = melds_go[i].Count; j > 0; j--)
                {
                    var go = melds_go[i][j - 1];
                    go.selected = false;
                    my_hand_go.Add(go);
                    melds_go[i].RemoveAt(j - 1);
                }
            }
            my_hand_go = sort_cards(my_hand_go);
        }

        public void AllMeldsReturnToHand()
        {
            for (int i = 1; i < 12; i++)
            {
                for (int j = melds_go[i].Count; j > 0; j--)
                {
                    var go = melds_go[i][j - 1];
                    go.selected = false;
                    my_hand_go.Add(go);
                    melds_go[i].RemoveAt(j - 1);
                }
            }
            my_hand_go = sort_cards(my_hand_go);
        }

        /// <summary>
        /// Reads the counters that BooksCount last set, so BooksCount must run first for a current
        /// answer.
        /// </summary>
        public bool legal_to_go_out()
            => natural_books >= 2 && unnatural_books >= 2;

        /// <summary>
        /// Get the point value for a card
        /// </summary>
        /// <param name="acard">the card you want the value of</param>
        /// <returns>the value of the card</returns>
        public int CardPointValue(Card acard)
        {
            // Any rank not listed, by its integer value, scores 0. mytable is read only for a
            // black three.
            int mycardvalue;
            switch ((int)acard.Rank)
            {
                case ((int)Rank.Ace):
                    mycardvalue = 20;
                    break;
                case ((int)Rank.Two):
                    mycardvalue = 20;
                    break;
                case ((int)Rank.Joker):
                    mycardvalue = 50;
                    break;
                case ((int)Rank.Three):
                    if (acard.Suit == Suit.Hearts || acard.Suit == Suit.Diamonds)
                    {
                        mycardvalue = 100; // red three
                    }
                    else
                    {
                        if (mytable!.Options.HasFlag(HandAndFootGameOptions.Black_3s_500_points))
                        {
                            mycardvalue = 500; // special option where a black three is a show-out bonus card 500
                        }
                        else
                        {
                            mycardvalue = 100; // normal black 3 100
                        }
                    }
                    break;
                case ((int)Rank.Four):
                case ((int)Rank.Five):
                case ((int)Rank.Six):
                case ((int)Rank.Seven):
                    mycardvalue = 5;
                    break;
                case ((int)Rank.Eight):
                case ((int)Rank.Nine):
                case ((int)Rank.Ten):
                case ((int)Rank.Jack):
                case ((int)Rank.Queen):
                case ((int)Rank.King):
                    mycardvalue = 10;
                    break;
                default:
                    mycardvalue = 0;
                    break;
            }
            return mycardvalue;
        }

        /// <summary>
        /// find the total value of a group of cards
        /// </summary>
        /// <param name="the_go">the group of cards to sum</param>
        /// <returns>the total sum</returns>
        public int CardValuesSum(List<GO> the_go)
        {
            int mycardvalue = 0;
            for (int gMeld = 0; gMeld < the_go.Count; gMeld++)
            {
                var r = CardPointValue(the_go[gMeld].card!);
                mycardvalue += r;
            }
            return mycardvalue;
        }

        public void BooksCount()
        {
            // All counters restart at zero, so each call is a full recount of slots 1–11.
            natural_books = 0;
            unnatural_books = 0;
            them_natural_books = 0;
            them_unnatural_books = 0;
            for (int index = 1; index < 12; index++)
            {
                int m = BookClassify(melds_go[index]);
                if (m == 0) natural_books++;
                if (m == 1) unnatural_books++;

                int th = BookClassify(them_melds_go[index]);
                if (th == 0) them_natural_books++;
                if (th == 1) them_unnatural_books++;
            }
        }

        /// <summary>
        /// book types
        /// </summary>
        /// <param name="meld">the cards to check</param>
        /// <returns>0 for a natural, 1 for an unnatural, 2 if it isn't a book</returns>
        public int BookClassify(List<GO> meld)
        {
            // Fewer than 7 cards is never a book, whatever the ranks. A 7-card meld with one Two
            // or Joker counts as unnatural.
            if (meld.Count < 7) return 2;
            bool natural = true;
            for (int i = 0; i < meld.Count; i++)
            {
                if (meld[i].card!.Rank == Rank.Two || meld[i].card!.Rank == Rank.Joker)
                    natural = false;
            }
            return natural ? 0 : 1;
        }

        /// <summary>
        /// Uses the book counters as they stand and does not recount them. Hand penalties are left
        /// out because RoundScoresCalculate is called with false.
        /// </summary>
        public void total_all_points()
        {
            Player myp = player_num_to_player_table(player_num)!;
            myp.foot_value = CardValuesSum(my_foot_go);
            myp.hand_value = CardValuesSum(my_hand_go);

            Team mm = TeamForPlayer(player_num);
            mm.clean_books_value = natural_books * 500;
            mm.dirty_books_value = unnatural_books * 300;
            my_hand_value = CardValuesSum(my_hand_go);

            red_3_value = melds_go[0].Count * 100;
            mm.red_3_value = red_3_value;

            meldCardPoints = 0;
            for (int index = 1; index < 12; index++)
            {
                meldCardPoints += CardValuesSum(melds_go[index]);
            }

            // With this option and more than six red threes, the meld count becomes meld points +
            // 5000 − red-three value. For example, 7 red threes give 700, and the team total count
            // + red_3_value then comes to meld points + 5000.
            if (mytable!.Options.HasFlag(HandAndFootGameOptions.Seven_red_3s))
            {
                if (red_3_value > 600)
                {
                    meldCardPoints = meldCardPoints + 5000 - red_3_value;
                }
            }
            mm.count = meldCardPoints;

            // The next seat is always on the other team, because seats alternate teams; seat 0
            // gives seat 1, which is Team2.
            Team th = TeamForPlayer((player_num + 1) % 4);
            th.clean_books_value = them_natural_books * 500;
            th.dirty_books_value = them_unnatural_books * 300;
            th.red_3_value = them_melds_go[0].Count * 100;
            int them_meld_value = 0;
            for (int index = 1; index < 12; index++)
            {
                them_meld_value += CardValuesSum(them_melds_go[index]);
            }
            if (mytable.Options.HasFlag(HandAndFootGameOptions.Seven_red_3s))
            {
                if (th.red_3_value > 600)
                {
                    them_meld_value = them_meld_value + 5000 - th.red_3_value;
                }
            }
            th.count = them_meld_value;

            RoundScoresCalculate(false);
            OnScoreChanged(EventArgs.Empty);
        }
        public void RoundScoresCalculate(bool includeHandPenalties = true)
        {
            // Returns without writing when round_num is outside 0–3, which also protects the
            // four-slot round_score arrays.
            if (round_num < 0 || round_num >= 4) return;

            int t1 = mytable!.Team1.count + mytable.Team1.red_3_value +
                     mytable.Team1.clean_books_value + mytable.Team1.dirty_books_value;
            int t2 = mytable.Team2.count + mytable.Team2.red_3_value +
                     mytable.Team2.clean_books_value + mytable.Team2.dirty_books_value;

            // For example, count 300 + red threes 200 + clean books 500 + dirty books 0 makes
            // 1000. With 40 points still in hands and feet, the team total becomes 960.
            if (includeHandPenalties)
            {
                t1 -= mytable.Team1.Player1.hand_value + mytable.Team1.Player1.foot_value +
                      mytable.Team1.Player2.hand_value + mytable.Team1.Player2.foot_value;
                t2 -= mytable.Team2.Player1.hand_value + mytable.Team2.Player1.foot_value +
                      mytable.Team2.Player2.hand_value + mytable.Team2.Player2.foot_value;
            }

            mytable.Team1.round_score[round_num]  = t1;
            mytable.Team2.round_score[round_num] = t2;

            // The grand totals are rebuilt from all four round slots, so rewriting the current
            // round never counts it twice.
            mytable.Team1.Grand_total = 0;
            mytable.Team2.Grand_total = 0;
            for (int i = 0; i < 4; i++)
            {
                mytable.Team1.Grand_total += mytable.Team1.round_score[i];
                mytable.Team2.Grand_total += mytable.Team2.round_score[i];
            }
        }

        public void FireScoreChanged()
        {
            OnScoreChanged(EventArgs.Empty);
        }

        public List<int> CollectHandCards()
            => my_hand_go.Select(g => g.card!.Sort_order).ToList();

        public List<int> CollectFootCards()
            => my_foot_go.Select(g => g.card!.Sort_order).ToList();

        public List<int>[] CollectMelds()
        {
            var r = new List<int>[12];
            for (int i = 0; i < 12; i++)
                r[i] = melds_go[i].Select(g => g.card!.Sort_order).ToList();
            return r;
        }

        /// <summary>
        /// Clears the lists in place and restores the same defaults as the field initializers. It
        /// sets mytable to null, so table-reading methods throw until a new table is assigned, and
        /// it raises no events.
        /// </summary>
        public void Reset()
        {
            my_hand_go.Clear();
            my_foot_go.Clear();
            discard_go.Clear();
            end_of_round_go.Clear();
            for (int i = 0; i < 12; i++)
            {
                melds_go[i].Clear();
                them_melds_go[i].Clear();
            }
            undo_items.Clear();
            meld_ranks.Clear();
            mytable = null;
            player_num = 0;
            pid = Guid.Empty;
            mydisplay_name = null;
            currentTurnPlayer = 0;
            round_num = -1;
            minimumMeldPoints = 50;
            isInFoot = false;
            ai_mode = false;
            votes_for_next_round = 0;
            lastPlayedHandNumber = -1;
            lastTurnWasMine = false;
            my_hand_value = 0;
            my_foot_value = 0;
            dirty_value = 0;
            clean_value = 0;
            them_dirty_value = 0;
            them_clean_value = 0;
            meldCardPoints = 0;
            red_3_value = 0;
            them_red_3_value = 0;
            math_value = 0;
            natural_books = 0;
            unnatural_books = 0;
            them_natural_books = 0;
            them_unnatural_books = 0;
        }

        /// <summary>
        /// Clears all card collections and per-round state so a fresh deal can run.
        /// </summary>
        public void ResetForNewRound()
        {
            // Needs mytable to be set. It keeps round_num, and sets currentTurnPlayer to -1 where
            // Reset uses 0.
            my_foot_go.Clear();
            my_hand_go.Clear();
            discard_go.Clear();

            for (int i = 0; i < 12; i++) melds_go[i].Clear();
            for (int i = 0; i < 12; i++) them_melds_go[i].Clear();

            discard_go.Clear();
            end_of_round_go.Clear();

            // Clear hand/foot data the server may have left from the prior round
            mytable!.Team1.Player1.hand_cards.Clear();
            mytable.Team1.Player1.foot_cards.Clear();
            mytable.Team1.Player2.hand_cards.Clear();
            mytable.Team1.Player2.foot_cards.Clear();
            mytable.Team2.Player1.hand_cards.Clear();
            mytable.Team2.Player1.foot_cards.Clear();
            mytable.Team2.Player2.hand_cards.Clear();
            mytable.Team2.Player2.foot_cards.Clear();

            unnatural_books = 0;
            natural_books = 0;
            them_unnatural_books = 0;
            them_natural_books = 0;
            dirty_value = 0;
            clean_value = 0;
            my_foot_value = 0;
            red_3_value = 0;
            meldCardPoints = 0;
            math_value = 0;
            my_hand_value = 0;
            lastTurnWasMine = false;
            currentTurnPlayer = -1;
            lastPlayedHandNumber = -1;
            isInFoot = false;
            votes_for_next_round = 0;

            // The change events fire after everything is cleared, so handlers read the cleared
            // values.
            OnMathChanged(EventArgs.Empty);
            OnScoreChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Recompute minimumMeldPoints based on the current round number.
        /// </summary>
        public void UpdateRoundMinValue()
        {
            // normal mode: 50, 100, 150, 200...
            // alternate mode: 30, 60, 90, 120...
            minimumMeldPoints = mytable!.Options.HasFlag(HandAndFootGameOptions.melds_30_60_90_120)
                ? 30 + round_num * 30
                : 50 + round_num * 50;
        }

        /// <summary>
        /// Counts selected cards in the hand only; the foot and the melds are not included.
        /// </summary>
        public int SelectedCardsCount()
        {
            int c = 0;
            for (int i = 0; i < my_hand_go.Count; i++)
                if (my_hand_go[i].selected) c++;
            return c;
        }

        /// <summary>
        /// Stamps hand_count / foot_count on the local player's Player row.
        /// </summary>
        public void StampPlayerCounts()
        {
            // Throws when player_num is outside 0–3, because the lookup returns null.
            Player? me = player_num_to_player_table(player_num);
            me!.foot_count = my_foot_go.Count;
            me!.hand_count = my_hand_go.Count;
        }
    }

}
