// Stand-in for the Photon cloud's game server: a small relay on 127.0.0.1 that copies of the program on this machine
// reach over TCP. It keeps the rooms (per game version), their players with custom properties, and passes on events
// and view state. Messages are object arrays whose first item names them; Write/Read carry the value types PUN sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;

public sealed class PhotonRelay
{
	sealed class Client
	{
		public BinaryWriter Out;
		public int ID;
		public string Nick;
		public Hashtable Props;
		public RelayRoom Room;
	}

	sealed class RelayRoom
	{
		public string Key;
		public int MaxPlayers;
		public bool IsOpen = true;
		public readonly List<Client> Players = new List<Client>();
		public int LastID;
	}

	readonly TcpListener listener;
	readonly Dictionary<string, RelayRoom> rooms = new Dictionary<string, RelayRoom>();

	PhotonRelay(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	// Null when the port is taken, by a relay of another copy.
	public static PhotonRelay Start(int port)
	{
		try { return new PhotonRelay(port); }
		catch (SocketException) { return null; }
	}

	void Accept()
	{
		while (true)
		{
			TcpClient tcp = listener.AcceptTcpClient();
			new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
		}
	}

	void Serve(TcpClient tcp)
	{
		var c = new Client { Out = new BinaryWriter(tcp.GetStream()) };
		try
		{
			var input = new BinaryReader(tcp.GetStream());
			while (true)
			{
				object[] m = (object[])Read(input);
				lock (rooms)
					Handle(c, m);
			}
		}
		catch (Exception) { }
		lock (rooms)
			Leave(c);
		tcp.Close();
	}

	void Handle(Client c, object[] m)
	{
		switch ((string)m[0])
		{
			case "join":
				string mode = (string)m[1], name = (string)m[2], version = (string)m[4];
				RelayRoom room;
				rooms.TryGetValue(version + "/" + name, out room);
				if (mode == "random")
					room = rooms.Values.FirstOrDefault(r => r.Key.StartsWith(version + "/") && r.IsOpen && (r.MaxPlayers == 0 || r.Players.Count < r.MaxPlayers));
				if (mode == "random" && room == null)
				{
					Send(c, "failed", (short)32760, "No match found");
					return;
				}
				if (mode == "create" && room != null || room != null && (!room.IsOpen || room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers))
				{
					Send(c, "failed", (short)32766, "Game closed or full");
					return;
				}
				if (room == null)
				{
					name = name ?? Guid.NewGuid().ToString();
					room = rooms[version + "/" + name] = new RelayRoom { Key = version + "/" + name, MaxPlayers = (int)m[3] };
				}
				c.Room = room;
				c.ID = ++room.LastID;
				c.Nick = (string)m[5];
				c.Props = (Hashtable)m[6];
				Send(c, "joined", c.ID, room.Players.Select(p => (object)new object[] { p.ID, p.Nick, p.Props }).ToArray());
				foreach (Client p in room.Players)
					Send(p, "entered", c.ID, c.Nick, c.Props);
				room.Players.Add(c);
				break;
			case "props":
				if (c.Room == null)
					break;
				foreach (KeyValuePair<object, object> p in (Hashtable)m[1])
					c.Props[p.Key] = p.Value;
				Others(c, true, "props", c.ID, m[1]);
				break;
			case "open":
				if (c.Room != null)
					c.Room.IsOpen = (bool)m[1];
				break;
			case "event":
				Others(c, true, "event", m[1], m[2], c.ID);
				break;
			case "view":
				Others(c, false, "view", m[1], m[2]);
				break;
		}
	}

	void Leave(Client c)
	{
		if (c.Room == null)
			return;
		c.Room.Players.Remove(c);
		Others(c, false, "left", c.ID);
		// The room goes as soon as its last player leaves, because EmptyRoomTtl never reaches the
		// relay; Photon keeps an empty room for that many milliseconds.
		if (c.Room.Players.Count == 0)
			rooms.Remove(c.Room.Key);
		c.Room = null;
	}

	void Others(Client c, bool self, params object[] m)
	{
		foreach (Client p in c.Room?.Players ?? new List<Client>())
			if (self || p != c)
				Send(p, m);
	}

	static void Send(Client c, params object[] m)
	{
		try { Write(c.Out, m); }
		catch (IOException) { }
		catch (ObjectDisposedException) { }
	}

	// The whole message is built first, so that a value that cannot be sent leaves the stream as it was.
	public static void Write(BinaryWriter w, object v)
	{
		var message = new MemoryStream();
		WriteValue(new BinaryWriter(message), v);
		lock (w)
		{
			w.Write(message.GetBuffer(), 0, (int)message.Length);
			w.Flush();
		}
	}

	static void WriteValue(BinaryWriter w, object v)
	{
		switch (v)
		{
			case null: w.Write('n'); break;
			case bool b: w.Write('b'); w.Write(b); break;
			case byte y: w.Write('y'); w.Write(y); break;
			case short s: w.Write('h'); w.Write(s); break;
			case int i: w.Write('i'); w.Write(i); break;
			case float f: w.Write('f'); w.Write(f); break;
			case string s: w.Write('s'); w.Write(s); break;
			case Vector3 p: w.Write('v'); w.Write(p.x); w.Write(p.y); w.Write(p.z); break;
			case Hashtable t:
				w.Write('t');
				w.Write(t.Count);
				foreach (KeyValuePair<object, object> p in t)
				{
					WriteValue(w, p.Key);
					WriteValue(w, p.Value);
				}
				break;
			case object[] a:
				w.Write('a');
				w.Write(a.Length);
				foreach (object o in a)
					WriteValue(w, o);
				break;
			// Photon can also send types such as long, double, int[] and Dictionary, but here any
			// type not listed above throws.
			default: throw new NotSupportedException("Photon cannot send a " + v.GetType().Name);
		}
	}

	public static object Read(BinaryReader r)
	{
		switch (r.ReadChar())
		{
			case 'n': return null;
			case 'b': return r.ReadBoolean();
			case 'y': return r.ReadByte();
			case 'h': return r.ReadInt16();
			case 'i': return r.ReadInt32();
			case 'f': return r.ReadSingle();
			case 's': return r.ReadString();
			case 'v': return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 't':
				var t = new Hashtable();
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					object key = Read(r);
					t[key] = Read(r);
				}
				return t;
			case 'a':
				var a = new object[r.ReadInt32()];
				for (int i = 0; i < a.Length; i++)
					a[i] = Read(r);
				return a;
			default: throw new IOException("bad Photon message");
		}
	}
}
