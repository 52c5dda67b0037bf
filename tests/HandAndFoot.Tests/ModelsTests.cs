/*
 * Checks the model types in memory, with no server. It covers seat order, turn, undo and
 * polymorphic JSON on a Hand and Foot table, and the join and leave rules on a Mexican Train
 * table. It also checks the DTOs built from a user contract, and how the Grok prompt builds a
 * request and parses a reply. Each fact makes its own objects, so the facts share no state and may
 * run in any order.
 */
using System.Text.Json;
using Core.Web;
using Microsoft.Extensions.Configuration;
using Models;
using Models.Contracts;
using Models.DTO;
using Xunit;

namespace HandAndFoot.Tests;

public class ModelsTests
{
    [Fact]
    public void Tables_SeatsAndJsonTypeTag()
    {
        var hf = new TableHandAndFoot { HandNumber = 6 };
        // Seats alternate between the teams: seat 0 is Team1.Player1, seat 1 Team2.Player1, seat 2
        // Team1.Player2 and seat 3 Team2.Player2.
        Assert.Equal((hf.Team1.Player1, hf.Team2.Player1, hf.Team1.Player2, hf.Team2.Player2),
            (hf.PlayerForSeat(0), hf.PlayerForSeat(1), hf.PlayerForSeat(2), hf.PlayerForSeat(3)));
        // Turn is derived from HandNumber; for hand 6 the expected seat is 2.
        Assert.Equal(2, hf.Turn);
        // A seat past the last one gives null rather than an exception.
        Assert.Null(hf.PlayerForSeat(4));
        hf.state = GameStateHandAndFoot.Running;
        hf.CardPlay = new TableCardPlay { HandNumber = 6, PlayerNum = 2, Undo = { new TableCardPlaySnapshot() } };
        // Undo is offered while the game is running, a snapshot exists and PlayerNum equals the
        // seat on turn (2); setting PlayerNum to 1 withdraws it.
        Assert.True(hf.CardUndoAvailable);
        hf.CardPlay.PlayerNum = 1;
        Assert.False(hf.CardUndoAvailable);
        // Serializing through the base type writes the "$type" discriminator as the first
        // property, and deserializing through TableBase restores the concrete class.
        string json = JsonSerializer.Serialize<TableBase>(hf);
        Assert.StartsWith("{\"$type\":\"TableHandAndFoot\"", json);
        Assert.IsType<TableHandAndFoot>(JsonSerializer.Deserialize<TableBase>(json));

        var mt = new TableMexicanTrain();
        var ann = new Player("Ann") { PlayerId = Guid.NewGuid() };
        Assert.Equal(0, mt.SeatJoin(ann));
        Assert.Equal(1, mt.SeatJoin(new Player("Bo")));
        // Joining again with the same PlayerId returns the seat Ann already holds, and
        // StateVersion stays at 2 from the two real joins.
        Assert.Equal((0, 2L), (mt.SeatJoin(ann), mt.StateVersion));
        // When seat 0 is vacated, Bo moves down from seat 1 to seat 0.
        mt.SeatLeave(0);
        Assert.Equal("Bo", mt.PlayerForSeat(0).DisplayName);
        mt.GameStarted = true;
        // Once GameStarted is set, both joining and leaving throw.
        Assert.Throws<InvalidOperationException>(() => mt.SeatJoin(new Player("Cy")));
        Assert.Throws<InvalidOperationException>(() => mt.SeatLeave(0));

        Assert.Equal((4, 2), (new TableCribbage().SeatCount, new TableCribbage(2).TeamCount));
        // Cribbage defaults to four seats and accepts a team count of 2, but rejects 3.
        Assert.Throws<ArgumentOutOfRangeException>(() => new TableCribbage(3));
    }

    [Fact]
    public void UserResults_FromContract()
    {
        var user = new UserContract(Guid.NewGuid()) { DisplayName = "Di", NormalizedLogin = "di@x.org", IsAdmin = true, PasswordHashed = "h" };
        var got = UserGetResult.From(user);
        // UserGetResult carries NormalizedLogin over as Email.
        Assert.Equal((user.Id, "Di", "di@x.org", true), (got.Id, got.DisplayName, got.Email, got.IsAdmin));
        // UserUpdateRequest carries the stored hash across as Password.
        Assert.Equal("h", UserUpdateRequest.From(user).Password);
        var stats = GameStatsHandAndFoot.CreateForUser(user.Id);
        // A new stats record uses the user's id as both its Id and its UserId.
        Assert.Equal((user.Id, user.Id), (stats.Id, stats.UserId));
    }

    [Fact]
    public void GrokPrompt_BuildsTheRequest_AndParsesTheReply()
    {
        // Model and MaxTokens are read from the GrokServiceProxy section; MaxTokens arrives as the
        // string "50" and is parsed to an int.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["GrokServiceProxy:Model"] = "m1", ["GrokServiceProxy:MaxTokens"] = "50",
        }).Build();
        var snapshot = new GrokMovePrompt.GameStateSnapshot { PlayerName = "Bot", DeckCount = 40,
            LegalMoves = { new GrokMovePrompt.LegalMove { MoveType = "Discard", AllowedCards = new List<string> { "Nine of Hearts" } } } };
        var request = GrokMovePrompt.RequestBuild(snapshot, config);
        // The request has a system message followed by a user message, and the user message lists
        // the legal cards.
        Assert.Equal(("m1", 50, "none"), (request.Model, request.MaxTokens, request.ReasoningEffort));
        Assert.Equal(new[] { "system", "user" }, request.Messages.Select(m => m.Role));
        Assert.Contains("Nine of Hearts", request.Messages[1].Content);
        // JsonOpts writes MaxTokens under the snake-case name max_tokens.
        Assert.Contains("\"max_tokens\":50", JsonSerializer.Serialize(request, GrokMovePrompt.JsonOpts));

        string content = JsonSerializer.Serialize(new { moveType = "Discard", card = "Nine of Hearts", comment = "ok" });
        // The reply has the shape of a chat completion: the move is a JSON string inside
        // choices[0].message.content, so MoveParse has to parse twice.
        string reply = JsonSerializer.Serialize(new { choices = new[] { new { message = new { role = "assistant", content } } } });
        var move = GrokMovePrompt.MoveParse(reply);
        Assert.Equal(("Discard", "Nine of Hearts"), (move.MoveType, move.Card));
        // Content that is not JSON raises a JsonException or a subclass of it rather than
        // returning an empty move.
        Assert.ThrowsAny<JsonException>(() => GrokMovePrompt.MoveParse("{\"choices\":[{\"message\":{\"content\":\"not json\"}}]}"));
    }
}
