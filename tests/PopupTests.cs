using Xunit;

public class PopupTests
{
	[Fact]
	public void QueuedPopupsShowOneAfterAnother()
	{
		using var game = GameRun.InMenu();
		string output = game.Run("frames 300", "call PopupManager.ShowQuitPopup", "call PopupManager.ShowRateUsPopup", "frames 5", "show",
			"call PopupManager.HideActualPopupByTappingElsewhere", "frames 30", "show", "call PopupManager.HideActualPopupByTappingElsewhere", "frames 30", "show");
		string[] shows = output.Split("scene: Menu");
		Assert.Equal(4, shows.Length);
		Assert.Contains("popup: QuitPopup", shows[1]);
		Assert.DoesNotContain("RatePopup", shows[1]);
		Assert.Contains("popup: RatePopup", shows[2]);
		Assert.DoesNotContain("popup:", shows[3]);
	}
}
