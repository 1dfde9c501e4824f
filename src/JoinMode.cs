/// <summary>Defines how a room is joined or created.</summary>
public enum JoinMode : byte
{
    /// <summary>
    /// The room must be created, it fails if is already created.
    /// </summary>
    Default,

    /// <summary>
    /// The room will be joined only if it already exists, otherwise it will be created.
    /// </summary>
    CreateIfNotExists,

    /// <summary>
    /// Rejoin a room if present, if not create it, and the player must have the same actor number as before.
    /// </summary>
    JoinOrRejoin,

    /// <summary>
    /// Rejoin a room, the player must have the same actor number as before.
    /// </summary>
    RejoinOnly
}
