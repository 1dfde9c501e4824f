// Stand-in for Unity's UnityEngine.WWW and WWWForm: a real HTTP request on a background task (a form POST when a
// form is given, else GET); file:// URLs read a local file. A coroutine yielding it waits until isDone. Each frame
// first waits (up to 10 s) for the requests in flight, so that runs repeat whatever the machine's speed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		byte[] data = new byte[0];
		string fault;
		Texture2D image;

		public WWW(string url) : this(url, null) { }

		static readonly List<Task> inFlight = new List<Task>();

		public WWW(string url, WWWForm form)
		{
			Task t = Task.Run(() => Fetch(url, form));
			lock (inFlight)
				inFlight.Add(t);
		}

		internal static void Settle()
		{
			Task[] all;
			lock (inFlight)
			{
				all = inFlight.ToArray();
				inFlight.Clear();
			}
			Task.WaitAll(all, 10000);
			lock (inFlight)
				inFlight.AddRange(Array.FindAll(all, t => !t.IsCompleted));
		}

		async Task Fetch(string url, WWWForm form)
		{
			try
			{
				if (url.StartsWith("file://"))
					data = File.ReadAllBytes(new Uri(url).LocalPath);
				else
				{
					using HttpResponseMessage r = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
					data = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode)
						fault = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				fault = e.Message;
			}
			done = true;
		}

		public bool isDone => done;
		public override bool keepWaiting => !done;
		public string error => done ? fault : null;
		public string text => done ? Encoding.UTF8.GetString(data) : "";

		public Texture2D texture
		{
			get
			{
				if (image == null && done)
				{
					var t = new Texture2D(2, 2);
					image = t.LoadImage(data) ? t : null;
				}
				return image;
			}
		}
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
	}
}
