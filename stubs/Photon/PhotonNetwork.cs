// Stand-in for PUN classic's PhotonNetwork: the static API the game calls; the state lives in PhotonRoomService.
using ExitGames.Client.Photon;

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	public const int MAX_VIEW_IDS = 1000;

	public static EventCallback OnEventCall;
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;

	public static bool connected { get { return PhotonRoomService.Connected; } }
	public static bool connectedAndReady { get { return PhotonRoomService.Connected; } }
	public static Room room { get { return PhotonRoomService.Room; } }
	public static bool inRoom { get { return room != null; } }
	public static PhotonPlayer player { get { return PhotonRoomService.LocalPlayer; } }
	public static bool isMasterClient { get { return inRoom && room.MasterClient == player; } }
	public static PhotonPlayer[] otherPlayers
	{
		get { return inRoom ? room.players.FindAll(p => p != player).ToArray() : new PhotonPlayer[0]; }
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		return PhotonRoomService.Connect(gameVersion);
	}

	public static void Disconnect()
	{
		PhotonRoomService.Disconnect();
	}

	public static bool JoinRandomRoom()
	{
		return PhotonRoomService.JoinRandomRoom();
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return PhotonRoomService.JoinOrCreateRoom(roomName, roomOptions);
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return PhotonRoomService.CreateRoom(roomName, roomOptions);
	}

	public static int AllocateViewID()
	{
		return PhotonRoomService.AllocateViewID();
	}

	public static void SetPlayerCustomProperties(Hashtable customProperties)
	{
		PhotonRoomService.SetProperties(player, customProperties);
	}

	// null removes every custom property of the local player.
	public static void RemovePlayerCustomProperties(string[] customPropertiesToDelete)
	{
		PhotonRoomService.RemoveProperties(customPropertiesToDelete);
	}

	/// <summary>
	/// sendReliable and options are ignored, so the event always goes to every player in the room,
	/// this one too, while PUN sends to the other players only when options is null.
	/// </summary>
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		return PhotonRoomService.RaiseEvent(eventCode, eventContent);
	}
}
