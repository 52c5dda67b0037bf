// STAND-IN part of stubs/GameServer: the tables, their shoes and seats, in memory.
using System.Security.Cryptography;
using DbEltavan;
using Domain;
using Microsoft.AspNetCore.SignalR;
using Models;
using Models.DTO;

namespace GameServer;

/// <summary>The hub clients join to hear their table: the group name is the table id.</summary>
public sealed class GameHub : Hub
{
    public Task GroupJoin(string group) => Groups.AddToGroupAsync(Context.ConnectionId, group);

    public Task GroupLeave(string group) => Groups.RemoveFromGroupAsync(Context.ConnectionId, group);
}

public static class Passwords
{
    public static string Hash(string password)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(password, salt));
    }

    public static bool Matches(string password, string hashed)
    {
        var parts = (hashed ?? "").Split(':');
        if (parts.Length != 2 || password == null) return false;
        return CryptographicOperations.FixedTimeEquals(Derive(password, Convert.FromBase64String(parts[0])), Convert.FromBase64String(parts[1]));
    }

    public static string NewRandom() => Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant();

    private static byte[] Derive(string password, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
}

public sealed class Tables
{
    private const int SeatCount = 4;
    private readonly object _gate = new();
    private readonly Dictionary<Guid, TableHandAndFoot> _tables = new();
    private readonly Dictionary<Guid, TableMeta> _metas = new();
    private readonly Dictionary<Guid, int> _leftMask = new();
    private readonly Dictionary<Guid, int> _voteMask = new();
    private readonly IHubContext<GameHub> _hub;

    public Tables(IHubContext<GameHub> hub) => _hub = hub;

    /// <summary>Sends message(args...) to the group, or to every connection when the group is empty.</summary>
    public static Task Relay(IHubContext<GameHub> hub, string group, string message, object[] args)
    {
        IClientProxy to = string.IsNullOrEmpty(group) || group == Guid.Empty.ToString() ? hub.Clients.All : hub.Clients.Group(group);
        return to.SendCoreAsync(message, args);
    }

    private void Send(Guid tableId, EnumCallbackMessage message, params object[] args)
        => _ = Relay(_hub, tableId.ToString(), message.ToString(), args);

    private void LobbyChanged() => _ = Relay(_hub, "", EnumCallbackMessage.LOBBYCHANGED.ToString(), Array.Empty<object>());

    /// <summary>Runs f on the table under the lock; 404 when there is no such table.</summary>
    public IResult Call(Guid tableId, Func<TableHandAndFoot, IResult> f)
    {
        lock (_gate)
            return _tables.TryGetValue(tableId, out var t) ? f(t) : Results.NotFound();
    }

    /// <summary>Call, then tell every lobby that the table list changed.</summary>
    private IResult LobbyCall(Guid tableId, Func<TableHandAndFoot, IResult> f)
    {
        var result = Call(tableId, f);
        LobbyChanged();
        return result;
    }

    public TableMeta Create(TableCreateRequest req)
    {
        var table = new TableHandAndFoot { Name = req.tableName, Options = req.options };
        var meta = new TableMeta
        {
            Name = req.tableName,
            CreatorDisplayName = req.playerName,
            PlayerNames = Enumerable.Repeat("Empty", SeatCount).ToArray(),
            TableRef = new Reference<TableBase>(table),
            GameKind = req.gameKind,
            IsJoinable = true,
            Options = req.options,
        };
        lock (_gate)
        {
            _tables[table.Id] = table;
            _metas[table.Id] = meta;
        }
        LobbyChanged();
        return meta;
    }

    public TablesAndGames MetasGet()
    {
        lock (_gate)
        {
            foreach (var (id, meta) in _metas)
            {
                meta.GameStarted = _tables[id].GameStarted;
                meta.RoundNumber = _tables[id].RoundNumber;
            }
            return new TablesAndGames { Metas = _metas.Values.ToList() };
        }
    }

    public IResult Sit(TableSitRequest req)
    {
        return LobbyCall(req.Id, t =>
        {
            var player = t.PlayerForSeat(req.SeatNumber);
            if (player == null) return Results.BadRequest("No such seat.");
            player.DisplayName = req.PlayerName;
            player.PlayerId = req.PlayerId;
            _metas[t.Id].PlayerNames[req.SeatNumber] = req.PlayerName;
            _leftMask.Remove(t.Id);
            return Results.Ok(t);
        });
    }

    public IResult Ready(Guid tableId, Guid userId) => Call(tableId, t =>
    {
        foreach (var p in t.AllPlayers.Where(p => p.PlayerId == userId))
            p.IsReadyToPlay = true;
        t.PlayersReady = t.AllPlayers.Count(p => p.IsReadyToPlay);
        return Results.Ok(t);
    });

    public IResult MetaUpdate(TableMetaUpdateRequest req)
    {
        return LobbyCall(req.Id, t =>
        {
            var meta = _metas[t.Id];
            if (req.IsJoinable.HasValue) meta.IsJoinable = t.IsJoinable = req.IsJoinable.Value;
            if (req.PlayerNames != null) meta.PlayerNames = req.PlayerNames;
            return Results.Ok();
        });
    }

    public IResult Upsert(TableBase table)
    {
        if (table is not TableHandAndFoot hf) return Results.BadRequest("Only Hand and Foot tables are kept here.");
        return LobbyCall(hf.Id, _ =>
        {
            _tables[hf.Id] = hf;
            return Results.Ok();
        });
    }

    public IResult Delete(Guid tableId)
    {
        return LobbyCall(tableId, t =>
        {
            _tables.Remove(t.Id);
            _metas.Remove(t.Id);
            return Results.Ok();
        });
    }

    public IResult Leave(Guid tableId, int seat) => Call(tableId, t =>
    {
        _leftMask[t.Id] = _leftMask.GetValueOrDefault(t.Id) | (1 << seat);
        Send(t.Id, EnumCallbackMessage.PLAYER_LEFT, t.PlayerForSeat(seat)?.DisplayName ?? "");
        int seated = Enumerable.Range(0, SeatCount).Count(s => (_leftMask[t.Id] & (1 << s)) == 0 && t.PlayerForSeat(s).PlayerId != Guid.Empty);
        return Results.Ok(seated);
    });

    public IResult Rejoin(Guid tableId, int seat) => Call(tableId, t =>
    {
        _leftMask[t.Id] = _leftMask.GetValueOrDefault(t.Id) & ~(1 << seat);
        Send(t.Id, EnumCallbackMessage.PLAYER_REJOIN, seat);
        return Results.Ok();
    });

    public IResult Subscribed(PlayerSubscribedRequest req) => Call(req.TableId, t =>
    {
        bool wasFull = t.SubscribedMask == t.SeatMaskFull;
        t.SubscribedMask |= (byte)(1 << req.PlayerNum);
        bool full = t.SubscribedMask == t.SeatMaskFull;
        if (full && !wasFull)
            Send(t.Id, EnumCallbackMessage.GAMEREADY);
        return Results.Ok(new PlayerSubscribedResponse(full, t.SubscribedMask, full && !wasFull, t.GameStarted));
    });

    public IResult DealSetup(DealSetupRequest req) => Call(req.TableId, t =>
    {
        t.RoundNumber = t.HandNumber = req.NewHandNumber;
        t.state = req.NewState;
        t.GameStarted = req.GameStarted;
        if (req.IsNewGame)
        {
            foreach (var team in new[] { t.Team1, t.Team2 })
            {
                team.round_score = new int[4];
                team.Grand_total = 0;
            }
        }
        return Results.Ok();
    });

    /// <summary>A fresh shuffled shoe of five 54-card decks; hands, melds and the pile are cleared.</summary>
    public static void ShoeNew(TableHandAndFoot t)
    {
        var shoe = new List<int>(270);
        for (int deck = 0; deck < 5; deck++)
        {
            for (int wire = 8; wire <= 59; wire++) shoe.Add(wire);
            shoe.Add(1);
            shoe.Add(1);
        }
        for (int n = shoe.Count - 1; n > 0; n--)
        {
            int k = RandomNumberGenerator.GetInt32(n + 1);
            (shoe[n], shoe[k]) = (shoe[k], shoe[n]);
        }
        t.the_deck = shoe;
        t.discard_pile.Clear();
        t.discard = 0;
        foreach (var team in new[] { t.Team1, t.Team2 })
        {
            foreach (var meld in team.Team_melds) meld.Clear();
            team.count = team.clean_books_value = team.dirty_books_value = team.red_3_value = 0;
        }
        foreach (var p in t.AllPlayers)
        {
            p.hand_cards.Clear();
            p.foot_cards.Clear();
            p.dealt_cards.Clear();
            p.drawn_cards.Clear();
            p.drawn_pile_meld.Clear();
            p.dealt_round = -1;
            p.drawn_round = p.drawn_hand_number = null;
            p.hand_count = p.foot_count = 13;
        }
    }

    public static List<int> TakeOffEnd(TableHandAndFoot t, int count)
    {
        count = Math.Max(0, Math.Min(count, t.the_deck.Count));
        var cards = t.the_deck.GetRange(t.the_deck.Count - count, count);
        t.the_deck.RemoveRange(t.the_deck.Count - count, count);
        return cards;
    }

    public IResult Deal(Guid tableId, int seat, int roundNumber, int count) => Call(tableId, t =>
    {
        var p = t.PlayerForSeat(seat);
        if (p == null) return Results.BadRequest("No such seat.");
        // The client retries a lost answer: the same seat and round get the same cards.
        if (p.dealt_round != roundNumber)
        {
            p.dealt_cards = TakeOffEnd(t, count);
            p.dealt_round = roundNumber;
        }
        return Results.Ok(new CardsGetResult { CardIndecies = p.dealt_cards, CardTotals = t.the_deck.Count });
    });

    public IResult Dealt(CardsDealtRequest req) => Call(req.TableId, t =>
    {
        var p = t.PlayerForSeat(req.PlayerNum);
        p.hand_cards = req.HandCards ?? new();
        p.foot_cards = req.FootCards ?? new();
        p.hand_count = req.HandCount;
        p.foot_count = req.FootCount;
        return Results.Ok();
    });

    public IResult Draw(Guid tableId, int seat, int roundNumber, int handNumber, int count) => Call(tableId, t =>
    {
        var p = t.PlayerForSeat(seat);
        if (p == null) return Results.BadRequest("No such seat.");
        if (!p.TurnDrawnFor(roundNumber, handNumber))
        {
            p.drawn_cards = TakeOffEnd(t, count);
            p.drawn_pile_meld.Clear();
            p.drawn_round = roundNumber;
            p.drawn_hand_number = handNumber;
            p.hand_cards.AddRange(p.drawn_cards);
            p.hand_count = p.hand_cards.Count;
        }
        return Results.Ok(new CardsGetResult { CardIndecies = p.drawn_cards, CardTotals = t.the_deck.Count });
    });

    public IResult PileTake(Guid tableId, int seat, int roundNumber, int handNumber) => Call(tableId, t =>
    {
        var p = t.PlayerForSeat(seat);
        if (p == null) return Results.BadRequest("No such seat.");
        if (t.Turn != seat || t.HandNumber != handNumber) return Results.Conflict("It is not this seat's turn.");
        if (p.TurnDrawnFor(roundNumber, handNumber)) return Results.Conflict("This turn has drawn already.");
        if (t.discard_pile.Count == 0) return Results.Conflict("The discard pile is empty.");
        int top = t.discard_pile[^1];
        int rank = top / 4;
        if (top == 1 || rank == 2 || rank == 3) return Results.Conflict("A wild card or a three on top blocks the pile.");
        var pair = p.hand_cards.Where(c => c / 4 == rank).Take(2).ToList();
        if (pair.Count < 2) return Results.Conflict("The hand has no pair to match the top card.");

        int take = Math.Min(7, t.discard_pile.Count);
        var taken = t.discard_pile.GetRange(t.discard_pile.Count - take, take);
        t.discard_pile.RemoveRange(t.discard_pile.Count - take, take);
        taken.RemoveAt(taken.Count - 1);
        foreach (int c in pair) p.hand_cards.Remove(c);
        p.hand_cards.AddRange(taken);
        p.hand_count = p.hand_cards.Count;

        var meld = new List<int> { top };
        meld.AddRange(pair);
        int slot = rank - 3;
        TeamFor(t, seat).Team_melds[slot].AddRange(meld);
        p.drawn_round = roundNumber;
        p.drawn_hand_number = handNumber;
        p.drawn_cards = new List<int>(taken);
        p.drawn_pile_meld = meld;
        t.discard = t.discard_pile.Count > 0 ? t.discard_pile[^1] : 0;
        return Results.Ok(new PileTakeResult { Slot = slot, MeldCards = meld, HandCards = taken, DiscardPile = new List<int>(t.discard_pile) });
    });

    private static Team TeamFor(TableHandAndFoot t, int seat) => seat % 2 == 0 ? t.Team1 : t.Team2;

    private static void SeatStore(TableHandAndFoot t, int seat, List<int> hand, List<int> foot, List<int>[] melds,
        int handValue, int footValue, int clean, int dirty, int red3, int count)
    {
        var p = t.PlayerForSeat(seat);
        p.hand_cards = hand ?? new();
        p.foot_cards = foot ?? new();
        p.hand_count = p.hand_cards.Count;
        p.foot_count = p.foot_cards.Count;
        p.hand_value = handValue;
        p.foot_value = footValue;
        var team = TeamFor(t, seat);
        if (melds != null)
            for (int i = 0; i < Math.Min(melds.Length, team.Team_melds.Length); i++)
                team.Team_melds[i] = melds[i] ?? new();
        team.clean_books_value = clean;
        team.dirty_books_value = dirty;
        team.red_3_value = red3;
        team.count = count;
    }

    public IResult TurnComplete(TurnCompleteRequest r) => Call(r.TableId, t =>
    {
        if (t.HandNumber >= r.NewHandNumber) return Results.Conflict("This turn was applied already.");
        t.HandNumber = r.NewHandNumber;
        t.discard_pile.Add(r.DiscardCardSortOrder);
        t.discard = r.DiscardCardSortOrder;
        t.total_discards++;
        SeatStore(t, r.PlayerNum, r.HandCards, r.FootCards, r.Melds, r.HandValue, r.FootValue,
            r.CleanBooksValue, r.DirtyBooksValue, r.Red3Value, r.CountValue);
        Send(t.Id, EnumCallbackMessage.NEWTURN, t.HandNumber);
        return Results.Ok();
    });

    public IResult RoundOver(RoundOverRequest r) => Call(r.TableId, t =>
    {
        t.HandNumber = r.NewHandNumber;
        SeatStore(t, r.PlayerNum, r.HandCards, r.FootCards, r.Melds, r.HandValue, r.FootValue,
            r.CleanBooksValue, r.DirtyBooksValue, r.Red3Value, r.CountValue);
        if (r.Team1RoundScores != null) t.Team1.round_score = r.Team1RoundScores;
        if (r.Team2RoundScores != null) t.Team2.round_score = r.Team2RoundScores;
        t.Team1.Grand_total = r.Team1GrandTotal;
        t.Team2.Grand_total = r.Team2GrandTotal;
        t.state = GameStateHandAndFoot.RoundOver;
        Send(t.Id, EnumCallbackMessage.NEWTURN, t.HandNumber);
        return Results.Ok();
    });

    public IResult Vote(VoteNextRoundRequest r) => Call(r.TableId, t =>
    {
        int mask = _voteMask.GetValueOrDefault(t.Id) | (1 << r.PlayerNum);
        int votes = Enumerable.Range(0, SeatCount).Count(s => (mask & (1 << s)) != 0);
        t.VotesForNextRound = votes;
        Send(t.Id, EnumCallbackMessage.VOTEROUND, r.PlayerNum);
        bool dealt = votes == SeatCount;
        var answer = new VoteNextRoundResponse(mask, votes, dealt);
        if (dealt)
        {
            t.RoundNumber++;
            t.HandNumber = t.RoundNumber;
            t.state = GameStateHandAndFoot.Running;
            ShoeNew(t);
            mask = 0;
            t.VotesForNextRound = 0;
            Send(t.Id, EnumCallbackMessage.DEALROUND);
        }
        _voteMask[t.Id] = mask;
        return Results.Ok(answer);
    });

    public IResult State(Guid tableId) => Call(tableId, t =>
    {
        TeamStateDto TeamState(Team team) => new(team.Team_melds, team.clean_books_value, team.dirty_books_value,
            team.red_3_value, team.count, team.round_score, team.Grand_total);
        var players = Enumerable.Range(0, SeatCount).Select(t.PlayerForSeat)
            .Select(p => new PlayerStateDto(p.hand_count, p.foot_count, p.hand_value, p.foot_value)).ToArray();
        return Results.Ok(new TableStateResponse(t.HandNumber, t.state, t.discard, t.the_deck.Count, t.PlayersReady,
            players, TeamState(t.Team1), TeamState(t.Team2)));
    });

    public bool Heartbeat(Guid tableId, Guid playerId)
    {
        lock (_gate)
        {
            if (!_tables.TryGetValue(tableId, out var t)) return false;
            foreach (var p in t.AllPlayers.Where(p => p.PlayerId == playerId))
                p.LastHeartbeatUtc = DateTime.UtcNow;
            return true;
        }
    }
}
