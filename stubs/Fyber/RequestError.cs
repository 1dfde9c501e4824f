// Stand-in for the Fyber SDK's FyberPlugin.RequestError: why an ad request failed.
namespace FyberPlugin
{
	public class RequestError
	{
		internal RequestError(string description)
		{
			Description = description;
		}

		public string Description { get; private set; }
	}
}
