// Stand-in for the Facebook SDK's Facebook.Unity.IResult: what every SDK call answers.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
}
