// Stand-in for the Facebook SDK's Facebook.Unity.IAppRequestResult: the answer to an app request (invite) dialog.
namespace Facebook.Unity
{
	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
	}
}
