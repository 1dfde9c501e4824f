// Stand-in for the Facebook SDK's Facebook.Unity.IGraphResult: the answer to a Graph API call (data, or a picture).
using UnityEngine;

namespace Facebook.Unity
{
	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}
}
