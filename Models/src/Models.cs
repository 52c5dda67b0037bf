/*
 * Shared enums for game kinds, host side, per-game moves, Hand and Foot states and option flags.
 */
namespace Models;
public enum GameKind { HandAndFoot = 0, Cribbage = 1, MexicanTrain = 2}
public enum PlayerHost { Client = 0, Server = 1}
public enum CribbageMoveKind { Discard = 0, Peg = 1 }
public enum MexicanTrainMoveKind { LastTile = 0, Play = 1, Draw = 2, Pass = 3 }
public enum GameStateHandAndFoot { Running = 0, RoundOver = 10, GettingReady = 95, NULL = 32766 }
/// <summary>
/// Each option is a distinct bit, so combining Seven_red_3s (1) with Enhanced (8) gives 9.
/// </summary>
[System.Flags]
public enum HandAndFootGameOptions { 
    None = 0, Seven_red_3s = 1, 
    melds_30_60_90_120 = 2,
    Black_3s_500_points = 4,
    Enhanced = 8,
    GrokAI = 16,
    Discard_pile_pickup = 32,
    True_hearts = 64}
