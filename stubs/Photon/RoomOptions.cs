// Stand-in for PUN classic's RoomOptions: settings of a room being created.
public class RoomOptions
{
	public byte MaxPlayers;
	public int EmptyRoomTtl;
}
