/*
 * Holds one team's state: two players, per-round scores, twelve meld lists and running score
 * tallies.
 */
using System.Diagnostics;

namespace Models;

[DebuggerDisplay("Player: {Player1.DisplayName} and Player: {Player2.DisplayName}")]
public class Team
{
    public Player Player1 { get; set; } = new Player();
    public Player Player2 { get; set; } = new Player();
    public int[] round_score { get; set; } = new int[4];
    public List<int>[] Team_melds { get; set; } = new List<int>[12];

    public Team()
    {
        // The array starts with twelve null slots, so each one is filled here and every meld
        // begins as an empty list.
        for (int i = 0; i < Team_melds.Length; i++)
        {
            Team_melds[i] = new List<int>();
        }
    }

    public int Grand_total { get; set; } = 0;
    public int clean_books_value { get; set; } = 0;
    public int dirty_books_value { get; set; } = 0;
    public int count { get; set; } = 0;
    public int red_3_value { get; set; } = 0;
}
