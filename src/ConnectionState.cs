/// <summary>
/// Connection lifecycle states, from disconnected through connected, plus an
/// application-initialising state.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
