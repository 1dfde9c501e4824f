// The Facebook stand-in's answer object (the SDK keeps its own result classes internal).
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	internal class FBResult : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
		public Texture2D Texture { get; set; }
		public string RequestID { get; set; }
	}
}
