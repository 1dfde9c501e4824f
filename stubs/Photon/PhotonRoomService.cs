// The Photon stand-in's client: connection, room, players, properties, events and view state (PhotonNetwork hands
// on to it). It talks to the relay (PhotonRelay) on 127.0.0.1 at the port PHOTON_RELAY_PORT (default 5055); the first
// copy of the program that finds no relay there starts it in its own process. What comes in is handled on the next
// frame, and callbacks go by name to every active behaviour that has them, as PUN sends them. While connected, frames
// keep to real time, as on a device, so that copies of the program go at the same pace.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonRoomService
{
	static readonly ConcurrentQueue<KeyValuePair<int, object[]>> incoming = new ConcurrentQueue<KeyValuePair<int, object[]>>();
	static readonly Dictionary<int, object[]> lastSent = new Dictionary<int, object[]>();
	static TcpClient tcp;
	static BinaryWriter output;
	static PhotonRelay relay;
	static string version, joining;
	static int session, lastViewID;
	static Stopwatch clock;
	static float clockStart, nextSend;

	public static bool Connected { get; private set; }
	public static Room Room { get; private set; }
	public static PhotonPlayer LocalPlayer { get; } = new PhotonPlayer(-1, string.Empty);

	public static bool Connect(string gameVersion)
	{
		if (tcp != null)
			return false;
		version = gameVersion;
		int port = int.TryParse(Environment.GetEnvironmentVariable("PHOTON_RELAY_PORT"), out int p) ? p : 5055;
		tcp = Open(port);
		if (tcp == null)
		{
			relay = relay ?? PhotonRelay.Start(port);
			tcp = Open(port);
		}
		int s = ++session;
		if (Handler.instance == null)
		{
			GameObject go = new GameObject("Photon stand-in");
			UnityEngine.Object.DontDestroyOnLoad(go);
			Handler.instance = go.AddComponent<Handler>();
		}
		if (tcp == null)
		{
			incoming.Enqueue(new KeyValuePair<int, object[]>(s, new object[] { "unreachable" }));
			return true;
		}
		output = new BinaryWriter(tcp.GetStream());
		var input = new BinaryReader(tcp.GetStream());
		new Thread(() =>
		{
			try
			{
				while (true)
					incoming.Enqueue(new KeyValuePair<int, object[]>(s, (object[])PhotonRelay.Read(input)));
			}
			catch (Exception)
			{
				incoming.Enqueue(new KeyValuePair<int, object[]>(s, new object[] { "lost" }));
			}
		}) { IsBackground = true }.Start();
		incoming.Enqueue(new KeyValuePair<int, object[]>(s, new object[] { "connected" }));
		return true;
	}

	static TcpClient Open(int port)
	{
		try { return new TcpClient("127.0.0.1", port); }
		catch (SocketException) { return null; }
	}

	public static void Disconnect()
	{
		if (tcp == null)
			return;
		Close();
		incoming.Enqueue(new KeyValuePair<int, object[]>(session, new object[] { "disconnected" }));
	}

	static void Close()
	{
		session++;
		tcp.Close();
		tcp = null;
		Connected = false;
		Room = null;
		lastSent.Clear();
		LocalPlayer.ID = -1;
	}

	public static bool JoinRandomRoom()
	{
		return Join("random", null, 0);
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions options)
	{
		return Join("joinOrCreate", roomName, options == null ? 0 : options.MaxPlayers);
	}

	public static bool CreateRoom(string roomName, RoomOptions options)
	{
		return Join("create", roomName, options.MaxPlayers);
	}

	static bool Join(string mode, string roomName, int maxPlayers)
	{
		if (!Connected || Room != null)
			return false;
		joining = mode;
		Send("join", mode, roomName, maxPlayers, version, LocalPlayer.NickName, LocalPlayer.CustomProperties);
		return true;
	}

	public static int AllocateViewID()
	{
		// The running number goes from 1 to 999 and then wraps, for example 999 % 999 + 1 = 1,
		// with no check for ids in use; PUN skips ids that a view still holds.
		lastViewID = lastViewID % (PhotonNetwork.MAX_VIEW_IDS - 1) + 1;
		return LocalPlayer.ID * PhotonNetwork.MAX_VIEW_IDS + lastViewID;
	}

	// A null value removes the key, as in PUN. In a room the change goes to every player, this one too.
	public static void SetProperties(PhotonPlayer player, Hashtable properties)
	{
		Apply(player, properties);
		if (Room != null)
			Send("props", properties);
	}

	static void Apply(PhotonPlayer player, Hashtable properties)
	{
		foreach (KeyValuePair<object, object> p in properties)
		{
			if (p.Value == null)
				player.CustomProperties.Remove(p.Key);
			else
				player.CustomProperties[p.Key] = p.Value;
		}
	}

	public static void RemoveProperties(string[] keys)
	{
		if (keys == null)
			LocalPlayer.CustomProperties.Clear();
		else
			foreach (string key in keys)
				LocalPlayer.CustomProperties.Remove(key);
	}

	internal static void SetOpen(Room room, bool open)
	{
		if (room == Room)
			Send("open", open);
	}

	// The event goes to every player in the room, this one too.
	public static bool RaiseEvent(byte eventCode, object content)
	{
		if (Room == null)
			return false;
		Send("event", eventCode, content);
		return true;
	}

	static void Send(params object[] message)
	{
		try { PhotonRelay.Write(output, message); }
		catch (IOException) { }
	}

	static void Receive(object[] m)
	{
		switch ((string)m[0])
		{
			case "connected":
				Connected = true;
				clock = Stopwatch.StartNew();
				clockStart = Time.realtimeSinceStartup;
				Call("OnConnectedToMaster");
				break;
			case "unreachable":
				Call("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
				break;
			case "joined":
				Room = new Room();
				LocalPlayer.ID = (int)m[1];
				foreach (object[] p in (object[])m[2])
					Room.players.Add(Player(p));
				Room.players.Add(LocalPlayer);
				Call("OnJoinedRoom");
				break;
			case "failed":
				Call(joining == "random" ? "OnPhotonRandomJoinFailed" : joining == "create" ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", new object[] { m[1], m[2] });
				break;
			case "entered":
				PhotonPlayer entered = Player(m.Skip(1).ToArray());
				Room?.players.Add(entered);
				Call("OnPhotonPlayerConnected", entered);
				break;
			case "left":
				PhotonPlayer left = Find((int)m[1]);
				if (left != null)
				{
					Room.players.Remove(left);
					// Unlike PUN, no OnMasterClientSwitched is called when the master client
					// leaves; Room.MasterClient just becomes the next player in the list.
					Call("OnPhotonPlayerDisconnected", left);
				}
				break;
			case "props":
				PhotonPlayer changed = Find((int)m[1]);
				if (changed != null)
				{
					Apply(changed, (Hashtable)m[2]);
					Call("OnPhotonPlayerPropertiesChanged", new object[] { changed, m[2] });
				}
				break;
			case "event":
				if (PhotonNetwork.OnEventCall != null)
					PhotonNetwork.OnEventCall((byte)m[1], m[2], (int)m[3]);
				break;
			case "view":
				PhotonView view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == (int)m[1]);
				if (view != null)
				{
					var stream = new PhotonStream(false, (object[])m[2]);
					foreach (IPunObservable observed in view.ObservedComponents.OfType<IPunObservable>())
						observed.OnPhotonSerializeView(stream, new PhotonMessageInfo());
				}
				break;
			case "lost":
				Close();
				// Every failure of the read loop, including a relay that closes normally, is
				// reported as DisconnectByServerTimeout; PUN gives the cause that actually
				// happened.
				Call("OnConnectionFail", DisconnectCause.DisconnectByServerTimeout);
				Call("OnDisconnectedFromPhoton");
				break;
			case "disconnected":
				Call("OnDisconnectedFromPhoton");
				break;
		}
	}

	static PhotonPlayer Player(object[] p)
	{
		var player = new PhotonPlayer((int)p[0], (string)p[1]);
		Apply(player, (Hashtable)p[2]);
		return player;
	}

	static PhotonPlayer Find(int id)
	{
		return Room?.players.Find(p => p.ID == id);
	}

	// The state of this player's views, at sendRateOnSerialize; a view synchronized on change only sends a change.
	static void SendViews()
	{
		if (Room == null || Time.realtimeSinceStartup < nextSend)
			return;
		nextSend = Time.realtimeSinceStartup + 1f / PhotonNetwork.sendRateOnSerialize;
		foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
		{
			if (!view.isMine || view.synchronization == ViewSynchronization.Off)
				continue;
			var stream = new PhotonStream(true, null);
			foreach (IPunObservable observed in view.ObservedComponents.OfType<IPunObservable>())
				observed.OnPhotonSerializeView(stream, new PhotonMessageInfo());
			object[] values = stream.ToArray();
			object[] last;
			if (view.synchronization == ViewSynchronization.UnreliableOnChange && lastSent.TryGetValue(view.viewID, out last) && last.SequenceEqual(values))
				continue;
			lastSent[view.viewID] = values;
			Send("view", view.viewID, values);
		}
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

	internal class Handler : MonoBehaviour
	{
		internal static Handler instance;

		void Update()
		{
			KeyValuePair<int, object[]> m;
			while (incoming.TryDequeue(out m))
				if (m.Key == session)
					Receive(m.Value);
			SendViews();
			if (Connected)
			{
				double ahead = Time.realtimeSinceStartup - clockStart - clock.Elapsed.TotalSeconds;
				if (ahead > 0)
					Thread.Sleep((int)(ahead * 1000));
			}
		}
	}
}
