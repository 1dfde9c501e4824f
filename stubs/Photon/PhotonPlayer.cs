// Stand-in for PUN classic's PhotonPlayer: a player (actor) in a room with its custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public PhotonPlayer(int id, string nickName)
	{
		ID = id;
		NickName = nickName;
	}

	public int ID { get; internal set; }
	public string NickName { get; set; }
	public Hashtable CustomProperties { get; } = new Hashtable();
}
