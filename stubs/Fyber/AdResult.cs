// Stand-in for the Fyber SDK's FyberPlugin.AdResult: how a shown ad ended.
namespace FyberPlugin
{
	public class AdResult
	{
		internal AdResult(AdFormat adFormat, string status, string message)
		{
			AdFormat = adFormat;
			Status = status;
			Message = message;
		}

		public AdFormat AdFormat { get; private set; }
		public string Status { get; private set; }
		public string Message { get; private set; }
	}
}
