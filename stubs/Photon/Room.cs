// Stand-in for PUN classic's Room: the room the local player is in.
using System.Collections.Generic;

public class Room
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

	internal Room(string name, byte maxPlayers)
	{
		Name = name;
		MaxPlayers = maxPlayers;
		IsOpen = true;
	}

	public string Name { get; private set; }
	public byte MaxPlayers { get; private set; }
	public bool IsOpen { get; set; }
	public int PlayerCount { get { return players.Count; } }
	internal PhotonPlayer MasterClient { get { return players.Count > 0 ? players[0] : null; } }
}
