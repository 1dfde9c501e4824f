/*
 * Wraps the PUN network callbacks for two-player online matches and exposes the last awakened
 * instance through a static property. Connect starts the session. When the master server is
 * reached, the client joins either a random room or, if roomNameWaiting holds a name, that exact
 * room as an invite game. A failed random join creates a new two-player room. Once in a room, the
 * client publishes its selected unit and profile data as player custom properties. Disconnect
 * callbacks send a visible lobby screen back to multiplayer select and reset the invite state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Facebook.Unity;

public class PhotonController : Photon.PunBehaviour {

	/// <summary>
	/// Set only in Awake, so Instance is null until an instance has awoken, and a later Awake
	/// replaces it.
	/// </summary>
	static PhotonController _instance;

	public string roomNameWaiting = string.Empty;

	public static PhotonController Instance {
		get {
			return _instance;
		}
	}

	public bool IsInviteGame { get; private set; }
	void Awake ()
	{
		_instance = this;
		Configure();
	}

	void Configure () {
		// Both the send rate and the serialize rate are 30 per second.
		PhotonNetwork.sendRate = 30;
		PhotonNetwork.sendRateOnSerialize = 30;
	}

	#region Button functions

	public void Connect () 
	{
		Debug.Log("Connecting to photon");
		// Only clients using the same game version are matched together.
		PhotonNetwork.ConnectUsingSettings(GameSettings.gameVersion.ToString());
	}

	public void Disconnect ()
	{
		Debug.Log("Disconnecting from photon");
		PhotonNetwork.Disconnect();
		PhotonNetwork.RemovePlayerCustomProperties (null);
	}

	#endregion

	#region Photon
	public override void OnConnectedToMaster ()
	{
		Debug.Log("OnconnectedToMaster");

		// An empty name means random matchmaking. Any other name joins or creates that room, and
		// IsInviteGame stays true until OnDisconnectedFromPhoton clears it.
		if(roomNameWaiting == string.Empty)
		{
			PhotonNetwork.JoinRandomRoom();
		}else
		{
			PhotonNetwork.JoinOrCreateRoom(roomNameWaiting,null, null);
			IsInviteGame = true;
		}
	}

	public override void OnJoinedRoom ()
	{
		Debug.Log("COnJoinedRoom");
		// "0" is sent unless the Facebook-only face option is chosen and a Facebook ID is stored.
		string _fbID = "0"; //guest id
		if (Singleton<GameSettings>.Instance.saveData.options.faceType == (int)FaceType.FB_ONLY && Singleton<GameSettings>.Instance.playerData.fbID.Length>0) {
			_fbID = Singleton<GameSettings>.Instance.playerData.fbID;
		}
		// The level is sent minus one, so a level 1 unit goes out as 0. The view ID is allocated
		// here and shared through the properties.
		ExitGames.Client.Photon.Hashtable _props = new ExitGames.Client.Photon.Hashtable {
			{ "characterID", Singleton<GameSettings>.Instance.selectedUnitUniqueID },
			{ "characterLevel", Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData (0).Level - 1 },
			{ "allocatedViewID", PhotonNetwork.AllocateViewID() },
			{ "skinID",  Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData (0).skinIndex },
			{ "comboID", Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData (0).SelectedCombo },
			{ "facebookID", _fbID },
			{ "exp", Singleton<GameSettings>.Instance.playerData.exp },
		};
		PhotonNetwork.SetPlayerCustomProperties (_props);
	}

    public override void OnPhotonRandomJoinFailed (object[] codeAndMsg)
    {
        Debug.Log("OnPhotonRandomJoinFailed");
        RoomOptions _options = new RoomOptions();
        _options.MaxPlayers = 2;
        // A TTL of 0 lets the room close as soon as it empties. The null name lets the server
        // generate one.
        _options.EmptyRoomTtl = 0;
        PhotonNetwork.CreateRoom(null, _options, null);
    }

	public override void OnConnectionFail (DisconnectCause cause)
	{
		Debug.LogFormat("OnConnectionFail Cause: {0}", cause.ToString());
	}

	public override void OnPhotonPlayerPropertiesChanged (object[] playerAndUpdatedProps)
	{
		Debug.Log("Player props changed");
	}

	public void SetPlayerSceneLoaded (bool state)
	{
		ExitGames.Client.Photon.Hashtable _props = new ExitGames.Client.Photon.Hashtable {
			{ "sceneReady", state }
		};
		PhotonNetwork.SetPlayerCustomProperties (_props);
	}

	/// <summary>
	/// Only acts while still in a room and while the lobby screen is showing.
	/// </summary>
	public override void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
	{
		//if my opponent disconnects ... then go back to multiplayer select
		if (PhotonNetwork.inRoom) {
			if (Singleton<UIScreenController>.Instance != null) {

				UILobby uiLobby = (Singleton<UIScreenController>.Instance.currentScreen as UILobby);
				if(uiLobby!=null)
				{
					uiLobby.OnBackSelected(UIScreenType.MultiplayerSelect);
					Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("mpOpponentDisconnected"));
				}
			}
		}
	}

	public override void OnDisconnectedFromPhoton ()
	{
		if (Singleton<UIScreenController>.Instance != null) {

			UILobby uiLobby = (Singleton<UIScreenController>.Instance.currentScreen as UILobby);
			if(uiLobby!=null)
			{
				uiLobby.OnBackSelected(UIScreenType.MultiplayerSelect);
			}
		}
		// Cleared so that the next master-server connection uses random matchmaking.
		roomNameWaiting = string.Empty;
		IsInviteGame = false;
	}

	public override void OnPhotonPlayerConnected (PhotonPlayer newPlayer)
	{
		if (Singleton<UIScreenController>.Instance != null) {

			UILobby uiLobby = (Singleton<UIScreenController>.Instance.currentScreen as UILobby);
			if(uiLobby!=null)
			{
				// When a second player joins while the lobby is showing, the currency bar's
				// back-button action is removed.
				Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
			}
		}
	}
	#endregion
}
