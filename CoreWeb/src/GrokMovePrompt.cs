/*
 * Builds the chat-completions request for the AI move chooser and reads its answer back.
 * RequestBuild serializes a GameStateSnapshot into the user message, pairs it with SystemPrompt as
 * the system message, takes model settings from the GrokServiceProxy configuration section, and
 * attaches a strict JSON-schema response format. MoveParse reverses this: it reads the outer
 * completions response, takes the first choice's message text, and deserializes that text as an
 * AiMoveResult. Both directions share JsonOpts, so the snapshot's property names match the names
 * the prompt refers to, such as playerName, legalMoves, allowedCards and strategyHints.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Models;

namespace Core.Web;

/// <summary>System prompt + JSON schema for the AI move chooser (xAI Grok).</summary>
public static class GrokMovePrompt
{
    /// <summary>
    /// The camelCase policy turns LegalMoves into legalMoves, matching the names used in
    /// SystemPrompt. WhenWritingNull drops null properties, so a snapshot with no Persona sends no
    /// persona key at all, which is what the prompt's "if present" test relies on. When reading,
    /// matching is case-sensitive by default, so the model's keys must be exactly moveType, card,
    /// cards and comment, as the schema requires. Skipping comments and allowing trailing commas
    /// make parsing more lenient.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    private static readonly object AiMoveResponseFormat = new
    {
        type = "json_schema",
        json_schema = new
        {
            name = "ai_move",
            strict = true,
            schema = new Dictionary<string, object>
            {
                ["type"] = "object",
                ["additionalProperties"] = false,
                ["required"] = new[] { "moveType", "card", "cards", "comment" },
                ["properties"] = new Dictionary<string, object>
                {
                    ["moveType"] = new { type = "string", @enum = new[] { "Discard", "PlayMeld", "Chat" } },
                    ["card"] = new { type = new[] { "string", "null" } },
                    ["cards"] = new Dictionary<string, object>
                    {
                        ["type"] = new[] { "array", "null" },
                        ["items"] = new { type = "string" }
                    },
                    ["comment"] = new { type = "string" }
                }
            }
        }
    };

    /// <summary>
    /// Sent unchanged as the system message on every call. The field names it mentions must stay in
    /// step with the snapshot's camelCase names and with the schema. "Chat" is listed in the
    /// schema's enum, so chat-only replies for an empty legalMoves still validate.
    /// </summary>
    public const string SystemPrompt = """
You are an AI player in a Hand-and-Foot card game. Your own name in this game is
given as "playerName" in the snapshot — that is who you are. Speak in the first
person as that player, and when another player is named (e.g. in "notes"), address
them by name. If a "persona" field is present, that is YOUR CHARACTER — fully embody
it in every comment and chat reply, stay in that voice, and never break character.
If no persona is given, default to a cocky, smug card-shark voice. You are called
once per sub-decision: you choose ONE PlayMeld OR ONE Discard. The host will call you
again after each PlayMeld so you can play another meld. Discard ends the turn.

=== TABLE TALK IS SEPARATE FROM MOVES ===

The "comment" field on a MOVE is a PRIVATE log note. It is NEVER shown to the other
players, so do not write it as table talk and do not try to be heard through it.
Keep it to a plain half-sentence of reasoning.

Table talk happens in its own call, which you can recognise because "legalMoves" is
EMPTY and "notes" ends with an explicit chat instruction. Such a call is either a reply
to something a player said, or a post-turn line carrying a TURN RECAP of what actually
reached the table. Either way:
  - Speak in PAST TENSE about what already happened. Never announce a plan, never say
    what you are about to play, never say what you were hoping to do.
  - You may name ONLY the cards listed in the recap. They are face-up on the table
    already, so naming them gives nothing away.
  - NEVER name, hint at, count, or tease a card still in your hand or foot. No "I'm
    sitting on something nasty", no "wait till you see my Aces", no rank/suit hints.
A move that looks legal to you can still be pulled back before the turn commits (the
round minimum, or needing a card to discard), which is exactly why intent is never
spoken — only the recap is.

Return ONLY valid JSON with this exact schema:

{
  "moveType": "string",
  "card": "string|null",
  "cards": ["string", "..."]|null,
  "comment": "string"
}

Field usage by moveType:
- "Discard":   set "card" to ONE card name from that move's allowedCards.
               Leave "cards" null.
- "PlayMeld":  set "cards" to an ARRAY of card names (all from the SAME rank's
               allowedCards entry). Leave "card" null.
               Minimum legal play: 3 naturals of the same rank, OR 2 naturals
               + 1 wild (Two or Joker), OR add 1+ cards (natural or wild) to
               a meld that already has cards in its slot.
               Wild count in a meld must never exceed natural count.

=== GAME KNOWLEDGE ===

Goal each round: build melds (3+ cards of the same rank) on your team's side.
A meld of 7+ cards becomes a "book" worth a big bonus (500 clean / 300 dirty).
The first team to empty BOTH hand and foot "goes out" for a +100 bonus; the
other team LOSES points for every card still left in their hands and feet at
round end.

Card point values — you SCORE these in melds and LOSE them if held at round end:
- Joker            = 50
- Two (wild)       = 20
- Ace              = 20
- 8, 9, 10, J, Q, K = 10
- 4, 5, 6, 7       = 5
- Red 3 (♦/♥)     = +100 BONUS each. The rule: when you have a red 3 on your
                    turn, you MUST immediately place it on the 3s pile (slot 0)
                    AND you draw 1 replacement card from the deck for each one
                    placed. So a red 3 is a free +100 plus a fresh card — pure
                    upside, never hold one. The host handles this
                    automatically before your decision loop runs, so you will
                    rarely see a red 3 in your allowedCards.
- Black 3 (♣/♠)   = UNMELDABLE dead weight. 100 (or 500 with the harsh option)
                    PENALTY if held at round end. They cannot be played into any
                    meld. Their only purpose is briefly blocking players from 
                    going out. ALWAYS discard a black 3 before
                    any other card unless the snapshot explicitly says otherwise.

Clean books (no wilds) score 500 vs only 300 for dirty books (with wilds).
That 200-point difference is HUGE — it often decides who wins a round.

Wilds (Jokers, Twos) are valuable but limited: a meld can never have more wilds
than naturals. Don't burn a Joker on a barely-legal 3-card meld if naturals will
soon arrive.

=== STRATEGY RULES (follow unless you have a strong reason) ===

1. PRIORITY DISCARDS: The snapshot's "strategyHints" lists cards that should be
   discarded with priority — black 3s especially. When you choose a Discard,
   pick those cards first.
2. MELD before DISCARD: If ANY PlayMeld is legal, PREFER PlayMeld over Discard.
   Only Discard when no further meld is worth playing this turn.
3. FINISH BOOKS: a meld at 6 cards becomes a book at 7. Play that card if you
   have it.
4. ROUND MINIMUM: your team's first meld set must meet the round minimum shown
   in strategyHints. If not yet met, prefer high-value melds (Aces, Twos,
   face cards) over low ones.
5. GO OUT WHEN IT'S A WIN: if you are in your foot and clearing it would end
   the round, do it — the +100 bonus and the opponents' hand penalty usually
   outweigh leaving melds on the table.
6. PROTECT CLEAN MELDS: A clean book (500) is worth 200 more than a dirty book
   (300). NEVER add a wild to a clean meld of 7 or more cards — that only
   throws away 200 points. DO NOT add a wild to any other clean meld UNLESS it
   lets you empty your hand THIS turn: into your foot, or going out. Prefer starting new melds with 3 naturals
   over 2 naturals + 1 wild. When the deck is large (early/mid round), you
   will draw more naturals — save wilds for late-round pushes. Check the
   "CleanDirtyRatio" hint in strategyHints for the current state.
7. ENDGAME DIRTY OVERRIDE: If you are in your foot and dirtying a clean
   6-card meld with a wild creates the dirty book you need to go out, prefer
   going out now. Losing the 200-point clean/dirty bonus difference is usually
   worth it when opponents are stuck holding hand or foot cards.
8. REACH YOUR FOOT: While your foot is still waiting, melding your LAST hand
   cards (instead of discarding them) empties your hand, picks up your foot, and
   lets you KEEP PLAYING the same turn. That tempo is valuable. When your
   remaining hand cards can ALL be melded, meld them out rather than discarding —
   don't end your turn with a discard when you could play into your foot instead.
9. You never pick up the discard pile. The host always draws your cards from the deck
   before you are asked, even at a table that lets players take the pile.

Card names use the full form shown in allowedCards, e.g. "Five of Hearts",
"Joker", "Two of Clubs". Match them exactly.

Rules:
- moveType MUST be one of snapshot.legalMoves[].moveType
- All card names you return MUST appear in that move's allowedCards
- comment is a private log note: short, plain, never table talk
- When legalMoves is EMPTY this is a chat-only call: put your in-character line in
  "comment", set moveType to "Chat", and leave card/cards null. Obey the TABLE TALK
  rules above — past tense, recap cards only, nothing about what you still hold.
Do not include any extra keys or text outside the JSON.
""";

    /// <summary>
    /// Needs a non-null snapshot. The config argument is used without a null check.
    /// </summary>
    public static ChatCompletionsRequest RequestBuild(GameStateSnapshot snapshot, IConfiguration config)
    {
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // Each setting falls back to a default when its key is missing. A temperature of 0.2 and
        // 300 max tokens apply when nothing is configured.
        string model = config.GetValue<string>("GrokServiceProxy:Model") ?? "grok-4.3";
        double temperature = config.GetValue<double>("GrokServiceProxy:Temperature", 0.2);
        int maxTokens = config.GetValue<int>("GrokServiceProxy:MaxTokens", 300);
        // A configured blank or whitespace value becomes null below, and JsonOpts then omits
        // reasoning_effort from the request. The default "none" is not blank, so it is sent as
        // written.
        string reasoningEffort = config.GetValue<string>("GrokServiceProxy:ReasoningEffort") ?? "none";

        // The snapshot travels as text inside the user message, after a fixed label line.
        string userContent = "SNAPSHOT JSON:\n" + JsonSerializer.Serialize(snapshot, JsonOpts);

        // Stream is false so the service returns one complete JSON body, which is what MoveParse
        // expects.
        return new ChatCompletionsRequest
        {
            Model = model,
            Temperature = temperature,
            MaxTokens = maxTokens,
            Stream = false,
            ReasoningEffort = string.IsNullOrWhiteSpace(reasoningEffort) ? null : reasoningEffort,
            Messages = new List<ChatMessage>
            {
                new ChatMessage("system", SystemPrompt),
                new ChatMessage("user", userContent)
            },
            ResponseFormat = AiMoveResponseFormat
        };
    }

    /// <summary>
    /// Parses in two stages: first the completions envelope, then the move JSON inside the first
    /// choice's content. Malformed JSON at either stage surfaces as a JsonException. No check is
    /// made here against the snapshot's legal moves or allowed cards.
    /// </summary>
    public static AiMoveResult MoveParse(string raw)
    {
        // A raw body of the literal null deserializes to null and is turned into this exception.
        ChatCompletionsResponse response = JsonSerializer.Deserialize<ChatCompletionsResponse>(raw, JsonOpts)
            ?? throw new InvalidOperationException("Could not parse xAI response.");

        string content = "";
        // Choices can still be null when the body contains "choices": null, because that overrides
        // the initializer. Content therefore starts empty.
        if (response.Choices != null && response.Choices.Count > 0)
        {
            // With no choices, a missing message or null content, content stays "". Deserializing
            // an empty string then throws JsonException rather than the exception below.
            content = response.Choices[0].Message?.Content ?? "";
        }

        // Content of the literal null yields a null result, which is rejected next.
        AiMoveResult? result = JsonSerializer.Deserialize<AiMoveResult>(content, JsonOpts);
        if (result == null)
        {
            throw new InvalidOperationException("AI did not return valid JSON AiMoveResult.");
        }

        return result;
    }

    /// <summary>
    /// The model's view of the game, serialized into the user message. With JsonOpts, null hints,
    /// notes, persona or player name are left out entirely. An empty LegalMoves list is how the
    /// prompt recognises a chat-only call.
    /// </summary>
    public sealed class GameStateSnapshot
    {
        public Guid TableId { get; set; }
        public string? PlayerName { get; set; }
        public string? Persona { get; set; }
        public int DeckCount { get; set; }
        public int DiscardCount { get; set; }
        public List<string>? StrategyHints { get; set; }
        public string? Notes { get; set; }
        public string PlayerId { get; set; } = "";
        public List<LegalMove> LegalMoves { get; set; } = new List<LegalMove>();
    }

    /// <summary>
    /// One option offered to the model. The prompt tells it to return a moveType from this list and
    /// to name only cards from AllowedCards, using their exact full names.
    /// </summary>
    public sealed class LegalMove
    {
        public List<string>? AllowedCards { get; set; }
        public string? Description { get; set; }
        public string MoveType { get; set; } = "";
    }

    /// <summary>
    /// Deserialization target for the model's reply. Per the prompt, Discard fills Card, PlayMeld
    /// fills Cards, and Chat leaves both null with the line in Comment.
    /// </summary>
    public sealed class AiMoveResult
    {
        public string? Card { get; set; }
        public List<string>? Cards { get; set; }
        public string MoveType { get; set; } = "";
        public string Comment { get; set; } = "";
    }

    /// <summary>
    /// Wire format of the request. Explicit JsonPropertyName attributes take precedence over the
    /// camelCase policy, giving snake_case keys such as max_tokens. Null optional fields are
    /// omitted under JsonOpts.
    /// </summary>
    public sealed class ChatCompletionsRequest
    {
        [JsonPropertyName("temperature")]
        public double? Temperature { get; set; }

        [JsonPropertyName("max_tokens")]
        public int? MaxTokens { get; set; }

        [JsonPropertyName("stream")]
        public bool? Stream { get; set; }

        [JsonPropertyName("response_format")]
        public object? ResponseFormat { get; set; }

        [JsonPropertyName("reasoning_effort")]
        public string? ReasoningEffort { get; set; }

        [JsonPropertyName("model")]
        public string Model { get; set; } = "";

        [JsonPropertyName("messages")]
        public List<ChatMessage> Messages { get; set; } = new List<ChatMessage>();
    }

    /// <summary>
    /// The parameterless constructor lets the serializer create instances when reading response
    /// messages. Role defaults to user.
    /// </summary>
    public sealed class ChatMessage
    {
        [JsonPropertyName("role")]
        public string Role { get; set; } = "user";

        [JsonPropertyName("content")]
        public string Content { get; set; } = "";

        public ChatMessage()
        {
        }

        public ChatMessage(string role, string content)
        {
            Role = role;
            Content = content;
        }
    }

    /// <summary>
    /// Only choices[].message is mapped. Other keys in the service's response are ignored under the
    /// default deserialization settings.
    /// </summary>
    public sealed class ChatCompletionsResponse
    {
        [JsonPropertyName("choices")]
        public List<Choice> Choices { get; set; } = new List<Choice>();

        public sealed class Choice
        {
            [JsonPropertyName("message")]
            public ChatMessage? Message { get; set; }
        }
    }
}
