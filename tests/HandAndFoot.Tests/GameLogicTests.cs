using Core;
using hfLogic;
using hfLogic.V2;
using Models;
using Xunit;

namespace HandAndFoot.Tests;

public class GameLogicTests
{
    private static GO Go(int wire) => new GO { card = hfLogic.Card.From(wire) };

    private static GameStateManager StateFor(HandAndFootGameOptions options, int seat = 0, int round = 0)
        => new GameStateManager { mytable = new TableHandAndFoot { Options = options }, player_num = seat, round_num = round };

    [Fact]
    public void TotalAllPoints_ScoresBothTeamsIntoTheRound()
    {
        var s = StateFor(HandAndFootGameOptions.None, seat: 1, round: 2);
        s.melds_go[0].Add(Go(13));                                     // red three: 100
        for (int i = 0; i < 7; i++) s.melds_go[MeldIndex(9)].Add(Go(36)); // clean book of nines: 70 + 500
        s.natural_books = 1;
        s.my_hand_go.Add(Go(56));                                      // ace left in hand
        s.them_melds_go[MeldIndex(4)].AddRange(new[] { Go(16), Go(17), Go(1) }); // 5 + 5 + 50

        s.total_all_points();
        Assert.Equal((100 + 70 + 500, 60), (s.mytable.Team2.round_score[2], s.mytable.Team1.round_score[2]));
        Assert.Equal(20, s.mytable.Team2.Player1.hand_value);

        s.RoundScoresCalculate(includeHandPenalties: true);
        Assert.Equal(670 - 20, s.mytable.Team2.Grand_total);
    }

    [Fact]
    public void SevenRedThrees_AndBlackThreeOption()
    {
        var s = StateFor(HandAndFootGameOptions.Seven_red_3s | HandAndFootGameOptions.Black_3s_500_points);
        for (int i = 0; i < 7; i++) s.melds_go[0].Add(Go(14));
        s.total_all_points();
        Assert.Equal(5000, s.mytable.Team1.round_score[0]);
        Assert.Equal(500, s.CardPointValue(hfLogic.Card.From(12)));
        Assert.Equal(100, StateFor(HandAndFootGameOptions.None).CardPointValue(hfLogic.Card.From(12)));
    }

    [Fact]
    public void MinimumMeld_RisesByRound()
    {
        var s = StateFor(HandAndFootGameOptions.None, round: 3);
        s.UpdateRoundMinValue();
        Assert.Equal(200, s.minimumMeldPoints);
        s = StateFor(HandAndFootGameOptions.melds_30_60_90_120, round: 1);
        s.UpdateRoundMinValue();
        Assert.Equal(60, s.minimumMeldPoints);
    }

    private static int MeldIndex(int rank) => rank - 3;

    [Fact]
    public void GlogicLoad_ThenVotes_LeaverMarker_HecklePeckAndSound()
    {
        Assert.Equal("loaded Bea votes 1001 marked heckles 1 pecks 1 sounds clap", EntryDomain.Run(GlogicLoad));
    }

    private static void GlogicLoad() => EntryDomain.Result(() =>
    {
        TestServices.Ensure();
        var logic = Factory.Resolve<GameLogicV2>();
        var state = Factory.Resolve<GameStateManager>();
        state.mytable = new TableHandAndFoot();
        state.mytable.Team2.Player1.DisplayName = "Bea";
        logic.player_num = 1;
        string errors = null;
        logic.Error += (_, e) => errors = e.Msg;
        logic.glogic_load().GetAwaiter().GetResult();
        string result = errors ?? (logic.bitmap_list.Count > 100 ? "loaded " + state.mydisplay_name : "too few bitmaps");
        // Votes from the other seats are tallied as seat bits; a seat outside 0-3 is ignored.
        foreach (int seat in new[] { 3, 0, 7 }) logic.VoteRoundHandlerAsync(seat).GetAwaiter().GetResult();
        result += " votes " + Convert.ToString(state.votes_for_next_round, 2);
        // A seat that leaves gets the AI marker in its name slot: 71 + seat 3 relative to seat 1.
        state.mytable.Team2.Player2.DisplayName = "Cal";
        var before = logic.bitmap_list[73];
        logic.elvis_left("Cal");
        result += ReferenceEquals(before, logic.bitmap_list[73]) ? " stays" : " marked";
        // A heckle from the table shows in a heckle lane; a peck from the seat whose turn it is
        // starts the explosion at that seat's name.
        var render = Factory.Resolve<RenderingManager>();
        logic.show_chat("Cal", "nice meld").GetAwaiter().GetResult();
        logic.pecking = true;
        state.currentTurnPlayer = 3;
        logic.player_clicking(3);
        result += $" heckles {render.heckle_GOs.Count(g => g.alpha == 1f)} pecks {render.explosion_GOs.Count(g => g.alpha == 1f)}";
        // A sound another seat sends (SENDINT) is queued for the window to play; this seat's own echo is not.
        logic.sound_que.Clear();
        logic.SoundHandler((int)snd.clap, 3);
        logic.SoundHandler((int)snd.ring, 1);
        result += " sounds " + string.Join(",", logic.sound_que);
        return result;
    });
}
