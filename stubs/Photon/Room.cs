// Stand-in for PUN classic's Room: the room the local player is in; closing it tells the relay.
using System.Collections.Generic;

public class Room
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	bool isOpen = true;

	public bool IsOpen
	{
		get { return isOpen; }
		set { isOpen = value; PhotonRoomService.SetOpen(this, value); }
	}
	public int PlayerCount { get { return players.Count; } }
	internal PhotonPlayer MasterClient { get { return players.Count > 0 ? players[0] : null; } }
}
