/*
 * Shows Fyber video ads from two placements, a rewarded one and a skippable one, and grants a
 * reward when a rewarded video is fully watched. OnAdAvailable stores ads from the SDK in two
 * slots. ShowRewardedAd starts a stored ad, clears its slot and records which reward it serves, or
 * sends a request if no ad is stored. OnAdFinished reads that recorded reward and the result
 * message to request rewards, log analytics and run a one-shot action set by SetAfterVideoAction.
 * It then requests fresh ads and restores game audio.
 */
using FyberPlugin;
using System.Collections.Generic;
using UnityEngine;


public class AdsController : Singleton<AdsController>
{
	/// <summary>
	/// Reward a video is shown for; none selects the skippable placement, and no CLOSE_FINISHED
	/// branch grants anything for it.
	/// </summary>
	public enum VideoReward
	{
		key,
		diamondSingle,
		diamondMulti,
		save,
		doubleCoin,
        tryCharacter,
        freeChest,
		none
	}

	/// <summary>
	/// Set by ShowRewardedAd before an ad starts and read by the later SDK callbacks; it keeps its
	/// value until the next show.
	/// </summary>
	private VideoReward currentVideoReward;
	/// <summary>
	/// One-shot action run only after a fully watched doubleCoin or tryCharacter video; dropped on
	/// abort or error.
	/// </summary>
	private System.Action afterVideo;
	/// <summary>
	/// Ads ready to play, or null when none is stored; a slot is cleared as soon as its ad starts.
	/// </summary>
	private Ad rewardedVideoAd;
	private Ad skippableVideoAd;

	void Start () 
	{
		string AppId = "YOUR_FYBER_APP_ID";
		string SecurityToken = "YOUR_FYBER_SECURITY_TOKEN";
        Fyber.With(AppId).WithSecurityToken(SecurityToken).Start();
	}

	void OnEnable ()
	{
		// Handlers are attached only while enabled; OnDisable removes the same seven one for one.
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;
		FyberCallback.AdStarted += OnAdStarted;
		FyberCallback.AdFinished += OnAdFinished;
		FyberCallback.VideoCached += OnVideoCached;
	}

	void OnDisable ()
	{
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;
		FyberCallback.AdStarted -= OnAdStarted;
		FyberCallback.AdFinished -= OnAdFinished;
		FyberCallback.VideoCached -= OnVideoCached;
	}

	private void OnVideoCached(bool cached)
	{
		Debug.Log("OnVideoCached" + cached);
	}

	private void OnAdAvailable(Ad ad)
	{
		// Placement "video" fills the skippable slot; every other placement, "rewardedVideo"
		// included, fills the rewarded slot.
		switch(ad.PlacementId)
		{
		case "video":
			skippableVideoAd = ad;
			Debug.Log("SkippableAdAvailable" );
			break;
		case "rewardedVideo":
			rewardedVideoAd = ad;
			Debug.Log("RewardedAdAvailable");
			break;
		default:
			rewardedVideoAd = ad;
			Debug.Log("RewardedAdAvailable");
			break;
		}
	}

	private void OnAdNotAvailable(AdFormat adFormat)
	{
		// Only a format is reported, so the slot to clear is picked from the last shown reward:
		// none clears the skippable slot, anything else the rewarded one.
		if(adFormat == AdFormat.REWARDED_VIDEO)
		{
			if(currentVideoReward == VideoReward.none)
			{
				skippableVideoAd = null;
			}
			else
			{
				rewardedVideoAd = null;
			}
			Debug.Log("OnAdNotAvailable");
		}
	}

	public void OnNativeExceptionReceivedFromSDK(string message)
	{
		Debug.Log(message);
	}

	private void OnAdStarted(Ad ad)
	{
		// Clears the slot of the ad that started so it is never started again.
		switch(ad.PlacementId)
		{
		case "video":
			skippableVideoAd = null;
			Debug.Log("SkippableAdAvailable" );
			break;
		case "rewardedVideo":
			rewardedVideoAd = null;
			Debug.Log("RewardedAdAvailable");
			break;
		}

		Debug.Log("OnAdStarted");
	}

	private void OnAdFinished(AdResult result)
	{
		switch(result.AdFormat)
		{
		case AdFormat.REWARDED_VIDEO:
		{
			Debug.Log("rewarded video closed with result: " + result.Status + "and message: " + result.Message);

			//if close button tapped before trigger end
			if(result.Message.Equals("CLOSE_ABORTED"))
			{
				Debug.Log("CLOSE_ABORTED");

				// An aborted video drops the pending action so it cannot fire after a later video.
				afterVideo = null;
			}

			if(result.Message.Equals("CLOSE_FINISHED"))
			{
				// Only a fully watched video grants a reward, chosen by the reward recorded when
				// the ad was shown.
				Debug.Log("CLOSE_FINISHED");

				//if key
				if(currentVideoReward == VideoReward.key)
				{
					//request key
					DatabaseHandler.Instance.RequestFreeKey();

					// Every VideoEnd event carries the same seven keys, with empty strings where a
					// value does not apply.
					Dictionary<string, object> parameters = new Dictionary<string, object>
					{
						{"source", "free key"},
						{"island_number", string.Empty},
						{"tournament_number", string.Empty},
						{"matches_won", string.Empty},
						{"match_count", string.Empty},
						{"coins_earned", string.Empty},
						{"gems_earned", string.Empty}
					};
					Analytics.Instance.VideoEnd(parameters);
				}
				//else if gem
				else if(currentVideoReward == VideoReward.diamondSingle || currentVideoReward == VideoReward.diamondMulti)
				{
					//pause from extra update
					CurrencyBar.Instance.PauseGemsUpdate(1.2f);

					//request gem
					DatabaseHandler.Instance.RequestFreeGems(((currentVideoReward == VideoReward.diamondSingle) ? FreeGemType.single : FreeGemType.multi));

					// gems_earned is 1 for diamondSingle and 3 for diamondMulti.
					Dictionary<string, object> parameters = new Dictionary<string, object>
					{
						{"source", "free gems"},
						{"island_number", string.Empty},
						{"tournament_number", string.Empty},
						{"matches_won", string.Empty},
						{"match_count", string.Empty},
						{"coins_earned", string.Empty},
						{"gems_earned", (currentVideoReward == VideoReward.diamondSingle) ? 1 : 3}
					};
					Analytics.Instance.VideoEnd(parameters);
				}
				//else if save
				else if(currentVideoReward == VideoReward.save)
				{
					//request save
					DatabaseHandler.Instance.SendRequestSaveTournament(GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, false);
							
					// tournament_number is logged one-based, so tournament index 0 logs 1, while
					// island_number is the raw area index; matches_won is the current opponent
					// index.
					Dictionary<string, object> parameters = new Dictionary<string, object>
					{
						{"source", "save"},
						{"island_number", GameSettings.Instance.selectedArea},
						{"tournament_number", GameSettings.Instance.selectedTournament+1},
						{"matches_won", GameSettings.Instance.areas[GameSettings.Instance.selectedArea].tournaments[GameSettings.Instance.selectedTournament].currentOpponentIndex},
						{"match_count", GameSettings.Instance.areas[GameSettings.Instance.selectedArea].tournaments[GameSettings.Instance.selectedTournament].opponents.Count},
						{"coins_earned", string.Empty},
						{"gems_earned", string.Empty}
					};
					Analytics.Instance.VideoEnd(parameters);
				}
				//else if double coin
				else if(currentVideoReward == VideoReward.doubleCoin)
				{
					//do action after video
					if(afterVideo != null)
					{
						afterVideo();
						// Cleared after running so the action fires at most once.
						afterVideo = null;
					}

					Dictionary<string, object> parameters = new Dictionary<string, object>
					{
						{"source", "double coins"},
						{"island_number", string.Empty},
						{"tournament_number", string.Empty},
						{"matches_won", string.Empty},
						{"match_count", string.Empty},
						{"coins_earned", string.Empty},
						{"gems_earned", string.Empty}
					};
					Analytics.Instance.VideoEnd(parameters);
				}
				//else if try
				else if(currentVideoReward == VideoReward.tryCharacter)
				{
					//do action after video
					if(afterVideo != null)
					{
						afterVideo();
						afterVideo = null;
					}

					Dictionary<string, object> parameters = new Dictionary<string, object>
					{
						{"source", "try character"},
						{"island_number", string.Empty},
						{"tournament_number", string.Empty},
						{"matches_won", string.Empty},
						{"match_count", string.Empty},
						{"coins_earned", string.Empty},
						{"gems_earned", string.Empty}
					};
					Analytics.Instance.VideoEnd(parameters);
				}
			}

			if(result.Message.Equals("ERROR"))
			{
				Debug.Log("ERROR");

				// On error the pending action is discarded, and for a character trial the unit
				// selection screen, if it is showing, is told the video failed.
				afterVideo = null;

				//if try
				if(currentVideoReward == VideoReward.tryCharacter)
				{
					if(UIScreenController.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection))
					{
						(UIScreenController.Instance.currentScreen as UnitSelectionScreen).TryVideoFailed();
					}
				}
			}

			// Both slots are refilled after every finished rewarded-format video, whatever the
			// outcome; each request is skipped if its slot already holds an ad.
			RequestVideo();
			RequestSkippableVideo();

			//if gem
			if((currentVideoReward == VideoReward.diamondSingle || currentVideoReward == VideoReward.diamondMulti))
			{
				// For gem videos the world map's diamond video item is removed after a full view
				// and re-enabled for any other message.
				if(result.Message.Equals("CLOSE_FINISHED"))
				{
					if(UIScreenController.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
					{
						(UIScreenController.Instance.currentScreen as UIWorldMap).itemSpawner.RemoveDiamondVideo(((currentVideoReward == VideoReward.diamondSingle) ? FreeGemType.single : FreeGemType.multi));
					}
				}
				else
				{
					if(UIScreenController.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
					{
						(UIScreenController.Instance.currentScreen as UIWorldMap).itemSpawner.ReEnableDiamondVideo(((currentVideoReward == VideoReward.diamondSingle) ? FreeGemType.single : FreeGemType.multi));
					}
				}
			}

		}
		break;
		}

		// Runs for a finished ad of any format, undoing the pause and music stop done in
		// ShowRewardedAd.
		GameSettings.Instance.isAdShowing = false;
		AudioManager.Instance.Resume();//keep it when video ends
		if(GameSettings.Instance.saveData.options.music && AudioMenu.Instance != null)
		{
			AudioManager.Instance.PlayMusic(AudioMenu.Instance.music);
		}
	}

	private void OnRequestFail(RequestError error)
	{
		Debug.Log("OnRequestError: " + error.Description);
	}

	public void RequestVideo()
	{
		if(rewardedVideoAd == null)
		{
			Debug.Log("ADS RequestVideo");
			// The new ad does not come back from this call; it arrives later through
			// OnAdAvailable.
			RewardedVideoRequester.Create()
					.WithPlacementId("rewardedVideo")
					.NotifyUserOnCompletion(false)
					.Request();
		}
	}

	public void RequestSkippableVideo()
	{
		if(skippableVideoAd == null)
		{
			Debug.Log("ADS RequestVideo");
			// Same as RequestVideo but for the skippable placement.
			RewardedVideoRequester.Create()
					.WithPlacementId("video")
					.NotifyUserOnCompletion(false)
					.Request();
		}
	}

	public void ShowCommercialBreakAd()
	{
		// A commercial break is a skippable video with no reward.
		ShowRewardedAd(VideoReward.none);
	}

	public void ShowRewardedAd(VideoReward forReward)
	{
		bool showAD = false;

		if(forReward == VideoReward.none)
		{
			if(skippableVideoAd != null)
			{
				showAD = true;
			}
		}
		else
		{
			if(rewardedVideoAd != null)
			{
				showAD = true;
			}
		}

		if(showAD)
		{
			// Audio is paused and music stopped before the ad starts; OnAdFinished resumes them.
			AudioManager.Instance.Pause();
			if(GameSettings.Instance.saveData.options.music)
			{
				AudioManager.Instance.StopMusic();
			}

			GameSettings.Instance.isAdShowing = true;

			// Recorded before Start so the finish callback can read which reward this video is
			// for.
			currentVideoReward = forReward;

			if(forReward == VideoReward.none)
			{
				skippableVideoAd.Start();
				// Clearing right after Start keeps the same ad from being started twice.
				skippableVideoAd = null;
			}
			else
			{
				rewardedVideoAd.Start();
				rewardedVideoAd = null;
			}
		}
		else
		{
			// With no ad ready nothing plays on this call; a request is sent so a later call can
			// succeed.
			if(forReward == VideoReward.none)
			{
				RequestSkippableVideo();
			}
			else
			{
				RequestVideo();
			}
		}
	}

	public void SetAfterVideoAction(System.Action action)
	{
		// Replaces any pending action; it runs only if the next fully watched video is doubleCoin
		// or tryCharacter.
		afterVideo = action;
	}

	public bool IsRewardedAdsReady()
	{
		// True while a rewarded ad is stored and not yet started.
		if(rewardedVideoAd != null)
			return true;
		else
			return false;
	}

	public bool IsSkippableAdsReady()
	{
		if(skippableVideoAd != null)
			return true;
		else
			return false;
	}
}
