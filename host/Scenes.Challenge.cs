/*
 * Registers Wiring extras for the challenge popup, its leaderboard tab and the invite popup. Most
 * entries go through Under, which moves the object made for a field from directly below its
 * component to below another of that component's objects, optionally labelling it. Each parent is
 * looked up when the extra runs, so the target field has to be assigned by then.
 */
using System;
using UnityEngine;

// The challenge popup with its states and leaderboard tab, and the Facebook challenge invite.
public static partial class Scenes
{
	static partial void ChallengeWiring()
	{
		// The two parents used most: the challenge page and the in-progress state.
		Func<ChallengePopup, GameObject> page = p => p.challengePage, inProgress = p => p.inProgressState;
		Under("joinState", page, "Join the challenge");
		Under("waitingState", page, "Waiting for the start");
		Under("inProgressState", page, "Challenge in progress");
		Under("endedState", page, "Challenge ended");
		Under("facebookConnectState", page, "Connect to Facebook");
		// The join button goes inside the join state rather than the page.
		Under("joinButton", p => p.joinState);
		foreach (string field in new[] { "participants", "timeLeft", "timer", "playersContent" })
			Under(field, page);
		foreach (string field in new[] { "roundsPlayed", "score", "playButton", "consumables", "addConsumableButton" })
			Under(field, inProgress);
		// The loading object stays under the popup itself but gets a label.
		Under("loading", p => p.gameObject, "Loading");
		Wiring.Extras["ChallengePopup.leaderboardTab"] = g => g.SetActive(false);
		Wiring.Extras["ChallengePopup.playerItemPrefab"] = g => g.AddComponent<UIBossLeaderboardItem>();
		foreach (string field in new[] { "coins", "gems", "keys", "exp" })
			Under<EndedChallengeState>(field, s => s.rewardGroup);
		// Each leaderboard score item gets five empty rank sprite slots.
		Wiring.Extras["LeaderboardTab.itemPrefab"] = g => g.AddComponent<UILeaderboardScoreItem>().ranks = new Sprite[5];
		Under<LeaderboardTab>("loading", t => t.gameObject, "Loading");
		foreach (string field in new[] { "resultRank", "resultChest", "claimButton" })
			Under<LeaderboardTab>(field, t => t.resultGroup);
		Wiring.Extras["InviteChallengePopup.availableContent"] = g =>
		{
			// The popup's confirm button is moved into the available content with its local values
			// kept.
			g.transform.parent.GetComponent<InviteChallengePopup>().confirm.transform.SetParent(g.transform, false);
			Label(g, "Join your friend's challenge");
		};
		Wiring.Extras["InviteChallengePopup.unavailableContent"] = g => Label(g, "You are already in a Facebook challenge");
	}

	static void Under(string field, Func<ChallengePopup, GameObject> parent, string label = null) => Under<ChallengePopup>(field, parent, label);

	// The object made for T.field goes under another of T's objects, with a label.
	static void Under<T>(string field, Func<T, GameObject> parent, string label = null) where T : Component =>
		Wiring.Extras[typeof(T).Name + "." + field] = g =>
		{
			// The object's current parent is the component's object; passing false keeps its local
			// position, rotation and scale after the move.
			g.transform.SetParent(parent(g.transform.parent.GetComponent<T>()).transform, false);
			if (label != null)
				Label(g, label);
		};
}
