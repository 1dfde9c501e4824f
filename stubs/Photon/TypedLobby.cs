// Stand-in for PUN classic's TypedLobby: the lobby a room is listed in (the game always passes null, the default one).
public class TypedLobby
{
}
