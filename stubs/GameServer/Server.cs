// Stand-in for the game's web server on 127.0.0.1: requestHandler.php (answered by Requests from the players'
// state), the data tables with their hashes, the news and the connectivity check page. Every path takes POST or GET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
	public class Server : IDisposable
	{
		static readonly string[] Tables = { "units", "bosses", "consumables", "challengeConsumables", "saves", "botSettings", "ranks" };
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAIAAAACACAYAAADDPmHLAAAAVklEQVR42u3BMQEAAADCoPVPbQwfoAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAOBvAI8AAYr5gj4AAAAASUVORK5CYII=");

		readonly string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
		readonly Requests requests;
		HttpListener listener;

		public int GameVersion { get; set; } = 18;
		public bool Maintenance { get; set; }
		public int WarnMaintenance { get; set; }
		// Seconds added to the real clock, so tests can move time forward.
		public int TimeOffset { get; set; }
		// Where the server's seconds come from, when not the wall clock (a host whose frames run faster than real time).
		public Func<int> Clock { get; set; }
		// A path answered as missing (404), so that a test can make one download fail.
		public string FailPath { get; set; }
		public Action<string> Log { get; set; }
		public string Address { get; private set; }

		internal int Now
		{
			get { return (Clock != null ? Clock() : (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()) + TimeOffset; }
		}

		public Server(string stateFile)
		{
			requests = new Requests(this, stateFile, dir);
		}

		public void Start()
		{
			for (int tries = 0; listener == null; tries++)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				HttpListener l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try
				{
					l.Start();
					listener = l;
					Address = "http://127.0.0.1:" + port;
				}
				catch (HttpListenerException) when (tries < 10)
				{
					l.Close();
				}
			}
			new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public void Dispose()
		{
			if (listener != null)
				listener.Close();
		}

		void Serve()
		{
			HttpListener l = listener;
			while (l.IsListening)
			{
				HttpListenerContext c;
				try
				{
					c = l.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				try
				{
					Answer(c);
				}
				catch (Exception e)
				{
					Write("error " + c.Request.Url.AbsolutePath + ": " + e.Message);
					c.Response.StatusCode = 500;
				}
				c.Response.Close();
			}
		}

		void Answer(HttpListenerContext c)
		{
			string path = c.Request.Url.AbsolutePath;
			byte[] data;
			if (path == "/requestHandler.php")
			{
				string body = new StreamReader(c.Request.InputStream).ReadToEnd();
				Dictionary<string, string> form = Form(body + "&" + c.Request.Url.Query.TrimStart('?'));
				string reply = requests.Handle(form);
				string id, pid;
				form.TryGetValue("requestID", out id);
				form.TryGetValue("pid", out pid);
				Write("req " + id + " pid=" + pid + " -> " + (reply.Length > 120 ? reply.Substring(0, 120) + "..." : reply));
				data = Encoding.UTF8.GetBytes(reply);
			}
			else
			{
				data = path == FailPath ? null : File(path);
				Write("get " + path + (data == null ? " (404)" : ""));
				if (data == null)
				{
					c.Response.StatusCode = 404;
					return;
				}
			}
			c.Response.ContentType = path.EndsWith(".png") ? "image/png" : "text/plain; charset=utf-8";
			c.Response.ContentLength64 = data.Length;
			c.Response.OutputStream.Write(data, 0, data.Length);
		}

		byte[] File(string path)
		{
			if (path == "/DataFiles/hashes.dat")
			{
				StringBuilder s = new StringBuilder();
				if (!Maintenance)
					s.Append("gameVersion:").Append(GameVersion).Append(';');
				foreach (string t in Tables)
					s.Append(t).Append(':').Append(Md5(Read("/DataFiles/" + t + ".dat"))).Append(';');
				return Encoding.ASCII.GetBytes(s.ToString());
			}
			if (path == "/news/newsHash.dat")
				return Encoding.ASCII.GetBytes(Md5(Read("/news/news.dat")));
			if (path.StartsWith("/news/") && path.EndsWith(".png"))
				return BlankPng;
			if (path.Contains("..") || !(path.StartsWith("/DataFiles/") || path.StartsWith("/news/") || path == "/internetCheck.html"))
				return null;
			return Read(path);
		}

		byte[] Read(string path)
		{
			string file = dir + path;
			return System.IO.File.Exists(file) ? System.IO.File.ReadAllBytes(file) : null;
		}

		static string Md5(byte[] data)
		{
			return Convert.ToHexString(MD5.HashData(data ?? new byte[0])).ToLowerInvariant();
		}

		static Dictionary<string, string> Form(string text)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int i = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
				string value = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
				string old;
				// A repeated field (areaIDs[]) keeps all its values, joined by ','.
				form[key] = form.TryGetValue(key, out old) ? old + "," + value : value;
			}
			return form;
		}

		void Write(string line)
		{
			if (Log != null)
				Log(line);
		}
	}
}
