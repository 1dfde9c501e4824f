/*
 * Serializable Facebook profile with id and name, and a request record carrying lobby, timestamps,
 * sender, a multiplayer flag and a room name.
 */
using System;

[Serializable]
public struct FacebookProfile
{
	public string id;
	public string name;
}

[Serializable]
public struct FacebookRequest
{
	public int lobbyID;
	public long timestamp;
	public string requestID;
	public FacebookProfile sender;
	public DateTime created;
	public bool isMultiplayerRequest;
	public string roomName;
}
