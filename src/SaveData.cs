/*
 * The device save is held as plain public fields. MiniGamesManager reads the mini-game tutorial
 * flags, and SocialManager appends reported achievements to the two id lists.
 */
using System;

/// <summary>
/// Everything the game keeps on the device, stored as one encrypted entry by GameSettings.
/// </summary>
[Serializable]
public class SaveData
{
	public TutorialState tutorialState;
	public SL_Options options;
	public SL_Area[] areas;
	public SL_Unit[] units;
	public AnalyticsData analyticsData = new AnalyticsData();

	/// <summary>
	/// SocialManager's Facebook login compares and writes playerData.fbID, not this field.
	/// </summary>
	public string fbID = "";
	/// <summary>
	/// Comma-separated area numbers, appended by SocialManager.AddToList after a successful report
	/// of 100 or more. Example: areas at index 0 and 2 give "1,3".
	/// </summary>
	public string unlockedAreas = "";
	/// <summary>
	/// Unit uniqueIDs in the same comma-separated form, appended after a successful unlock
	/// achievement report.
	/// </summary>
	public string unlockedHeroes = "";

	public float sessionTimeCum;
	public int gamesPlayed;
	public int lastActualExp;
	public int lastChallengeRound;
	public int skinOfferCount;
	public int skinOfferIndex;

	public int starterPackOfferTime;
	public bool starterPackClaimed;
	public int oneTimeOfferTime;
	public bool oneTimeOfferClaimed;

	public int dailyBonusCurrentIndex;
	public int dailyBonusLastDay;
	public int dailyCommonID;
	public int dailyCommonCount;
	public int dailyRareID;
	public int dailyRareCount;
	public int dailyEpicID;
	public int dailyEpicCount;

	public bool doubleClaimed;
	public bool newNewsViewed;
	public bool challengeShowedAfterJoin;
	public bool showedChallengeResults;
	public bool tourney3HandShowed;

	// The flags below are also kept on the server (DatabaseHandler's saved states).
	public bool savedTournament;
	public bool saveTutorialShowed;
	/// <summary>
	/// MiniGamesManager.StartMiniGame starts the cage, tesla or freeze tutorial only while that
	/// kind's flag here is false.
	/// </summary>
	public bool cageTutorialShowed;
	public bool teslaTutorialShowed;
	public bool freezeTutorialShowed;
	public bool upgradeTutorialShowed;
	public bool comboTutorialShowed;
	public bool firstComboUnlocked;
	public bool playPressedAtLeastOnce;
	public bool chestUnlockPopupShowed;
	public bool rateUsAfterBossShowed;
	public bool rateUsArea4Showed;
	public bool areaDefeatedTutorialShowed;
	public bool bossTutorialHandShowed;
	public bool leaderboardTutorialHandShowed;
	public bool leaderboardPopupShowed;
	public bool playedBossFight;
	public bool hasLinkedFacebook;
	public bool notificationsShowedAfterUpgrade;
	public bool showedBossTutorial;
	public bool challengeTutorialShowed;
	public bool multiplayerTutorialShowed;
}
