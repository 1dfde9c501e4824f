using System;


/// <summary>
/// A lobby defines how "rooms are found" - it does define the matchmaking expectations.
/// </summary>
/// <remarks>
/// Lobbies are a server side construct. You can join and leave them but not create.
///
/// An application can join a lobby and get a list of active rooms (their state).
/// This can get filtered and room-listings will update every second.
///
/// Up to v4, operation <see cref="OpJoinLobby"/> does not return any room list,
/// so the player stays "outside" of any list and won't be disturbed by changes in the room-list.
/// If you're developing a room-browser, use the <see cref="TypedLobby"/> class of the C# client lib.
///
/// Actual room listings will be pushed to the clients (fast, without polling).
/// </remarks>
public enum LobbyType : byte
{
    /// <summary>
    /// Standard lobby:
    /// Keeps list of room infos with all custom properties defined as "propsListedInLobby" (on Master Server when creating a room).
    /// </summary>
    Default = 0,

    /// <summary>
    /// Multiplayer SQL Lobby:
    /// Works like Default lobby with the additon of an SQL filter (for room custom properties and other room and matchmaking properties).
    /// </summary>
    SqlLobby = 2,

    /// <summary>
    /// Asynchronous Random Lobby (not available on Photon Cloud):
    /// When listing games in this lobby, this returns a JoinRandom game automatically.
    /// When creating games in this lobby, they are invisible and can only get joined through JoinRandom.
    /// </summary>
    AsyncRandomLobby = 3,
}
