// The Photon stand-in's one place for connection, room, players, properties and events (PhotonNetwork hands on to it).
// It works offline in this process: answers come on a later frame, as from a server, and callbacks go by name to
// every active behaviour that has them, as PUN sends them. No one else is on this server, so a random join finds no
// room and a created room holds only the local player.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonRoomService
{
	static bool connecting;
	static int session;
	static int lastViewID;

	public static bool Connected { get; private set; }
	public static Room Room { get; private set; }
	public static PhotonPlayer LocalPlayer { get; } = new PhotonPlayer(-1, string.Empty);

	public static bool Connect(string gameVersion)
	{
		if (Connected || connecting)
			return false;
		connecting = true;
		Later(() =>
		{
			connecting = false;
			Connected = true;
			Call("OnConnectedToMaster");
		});
		return true;
	}

	public static void Disconnect()
	{
		if (!Connected && !connecting)
			return;
		session++;
		connecting = false;
		Connected = false;
		Room = null;
		LocalPlayer.ID = -1;
		Later(() => Call("OnDisconnectedFromPhoton"));
	}

	public static bool JoinRandomRoom()
	{
		if (!Connected || Room != null)
			return false;
		Later(() => Call("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" }));
		return true;
	}

	// No room of that name can exist here while the local player is outside it, so it is created.
	public static bool JoinOrCreateRoom(string roomName, RoomOptions options)
	{
		return CreateRoom(roomName, options);
	}

	public static bool CreateRoom(string roomName, RoomOptions options)
	{
		if (!Connected || Room != null)
			return false;
		Later(() =>
		{
			if (Room != null)
				return;
			Room = new Room(roomName ?? Guid.NewGuid().ToString(), options == null ? (byte)0 : options.MaxPlayers);
			LocalPlayer.ID = 1;
			Room.players.Add(LocalPlayer);
			Call("OnJoinedRoom");
		});
		return true;
	}

	public static int AllocateViewID()
	{
		lastViewID = lastViewID % (PhotonNetwork.MAX_VIEW_IDS - 1) + 1;
		return LocalPlayer.ID * PhotonNetwork.MAX_VIEW_IDS + lastViewID;
	}

	// A null value removes the key, as in PUN.
	public static void SetProperties(PhotonPlayer player, Hashtable properties)
	{
		foreach (KeyValuePair<object, object> p in properties)
		{
			if (p.Value == null)
				player.CustomProperties.Remove(p.Key);
			else
				player.CustomProperties[p.Key] = p.Value;
		}
		if (Room != null)
			Later(() => Call("OnPhotonPlayerPropertiesChanged", new object[] { player, properties }));
	}

	public static void RemoveProperties(string[] keys)
	{
		if (keys == null)
			LocalPlayer.CustomProperties.Clear();
		else
			foreach (string key in keys)
				LocalPlayer.CustomProperties.Remove(key);
	}

	// Only the local player is here, so an event reaches it when it is among the receivers.
	public static bool RaiseEvent(byte eventCode, object content, ReceiverGroup receivers)
	{
		if (Room == null)
			return false;
		if (receivers == ReceiverGroup.All || (receivers == ReceiverGroup.MasterClient && PhotonNetwork.isMasterClient))
		{
			int sender = LocalPlayer.ID;
			Later(() =>
			{
				if (PhotonNetwork.OnEventCall != null)
					PhotonNetwork.OnEventCall(eventCode, content, sender);
			});
		}
		return true;
	}

	// Answers of an earlier connection are dropped once it has been disconnected.
	static void Later(Action answer)
	{
		int s = session;
		StandInFrames.Later(() =>
		{
			if (s == session)
				answer();
		});
	}

	static void Call(string method, object argument = null)
	{
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			MethodInfo m = behaviour == null ? null : behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null)
				m.Invoke(behaviour, m.GetParameters().Length == 0 ? null : new object[] { argument });
		}
	}
}
