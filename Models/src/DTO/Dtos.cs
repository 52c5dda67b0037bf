namespace Models.DTO;

/// <summary>Body of a card action at a Hand and Foot table.</summary>
public record CardPlayRequest(
    Guid TableId,
    int PlayerNum,
    int RoundNumber,
    int HandNumber,
    long ExpectedVersion,
    int Card,
    int Slot)
{
    /// <summary>
    /// Several cards played at once. Empty (and ignored) on an ordinary single-card play;
    /// <see cref="CardsToPlay"/> is the one place that uses it over the single-card pair.
    /// </summary>
    public int[] Cards { get; init; } = Array.Empty<int>();

    /// <summary>
    /// The cards this request actually stages: <see cref="Cards"/> when several were named,
    /// otherwise the single <see cref="Card"/>.
    /// </summary>
    public IReadOnlyList<int> CardsToPlay => Cards is { Length: > 0 } ? Cards : [Card];
}

/// <summary>A request to claim bot seats at a table.</summary>
public record BotSeatsClaimRequest(Guid TableId, Guid ClaimantId);

/// <summary>
/// The bot-seat claim reply: which seats are bots, and the claim mask.
/// </summary>
public record BotSeatsClaimResponse(int[] Seats, byte ClaimMask);
