/// <summary>Enum used to switch between matchmaking modes (which can be simple ways to spread out players to more rooms).</summary>
/// <remarks>Set the <see cref="RoomOptions.MatchmakingMode"/> before you create a room to switch which mode will be used.</remarks>
public enum MatchmakingMode : byte
{
    /// <summary>
    /// Default mode: Rooms are being filled by Master Server's room list sorting. Oldest room with open slots first.
    /// </summary>
    FillRoom,

    /// <summary>
    /// Fills the oldest rooms with less players first.
    /// </summary>
    SerialMatching,

    /// <summary>
    /// Matchmaking based on pseudo-random order of rooms (recalculated as rooms become empty/non-empty).
    /// </summary>
    /// <remarks>
    /// Approximately fills all rooms at same rate with players.
    /// Matchmaking slightly slower than one at a time (FillRoom).
    /// </remarks>
    RandomMatching,
}
