/*
 * Registers the Wiring extras and array lengths for the menu bar, news, leaderboards, rank bar,
 * battle results, boss, options and debug popups. Entries are keyed "Type.field"; each extra runs
 * on the object made for that field, and where it needs the owning component it takes it from the
 * object's parent. Caption and NickField cover the repeated text and input-field setup.
 */
using UnityEngine;
using UnityEngine.UI;

// The popups of the menu bar, options, rank, boss and attacks: their items' inspector wiring.
public static partial class Scenes
{
	static partial void PopupWiring()
	{
		Wiring.Extras["NewsPopup.newsItemPrefab"] = g =>
		{
			UINewsItem item = g.AddComponent<UINewsItem>();
			// News headers get two alternating colour pairs, with text colours inverted against
			// the background.
			item.headerColors = new[] { Color.white, Color.black };
			item.headerTextColors = new[] { Color.black, Color.white };
		};
		Wiring.Extras["CurrencyBar.currencyEffectPrefab"] = g => g.AddComponent<CurrencyEffect>();
		Wiring.Lengths["CurrencyEffect.icons"] = 3;
		Wiring.Extras["UIMenuBar.newsNotification"] = g => Label(g, "New");
		Wiring.Extras["NewsPopup.newsScroll"] = Wiring.Extras["LeaderboardScorePopup.leaderboardsScroll"] = g => g.GetComponent<ScrollRect>().verticalScrollbar = Child<Scrollbar>(g, "Scrollbar");
		Wiring.Extras["LeaderboardScorePopup.leaderboardItemPrefab"] = g => g.AddComponent<UILeaderboardScoreItem>().ranks = new Sprite[5];
		Wiring.Extras["LeaderboardScorePopup.tutorialTextPrefab"] = g => Label(g, "The best players of the season win a chest");
		Wiring.Lengths["RankBar.horizontalGroups"] = 1;
		Wiring.Lengths["RankBar.summaryRewards"] = 3;
		// The progress image's extra sets the parent RankBar's reward sprites and scale curve
		// through Inspector.
		Wiring.Extras["RankBar.progressImage"] = g =>
		{
			RankBar bar = g.transform.parent.GetComponent<RankBar>();
			Inspector(bar, "rewardSprites", new Sprite[4]);
			Inspector(bar, "rankUpTextScaleCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		};
		Wiring.Extras["RankBar.rankBadge"] = g =>
		{
			var ranks = new System.Collections.Generic.List<Rank>();
			// Three ranks named "Rank3", "Rank6" and "Rank9", each with its limit and a "Text"
			// child.
			foreach (int limit in new[] { 3, 6, 9 })
			{
				Rank rank = Child<Rank>(g, "Rank" + limit);
				Inspector(rank, "rankLimit", limit);
				Inspector(rank, "rankText", Child<Text>(rank.gameObject, "Text"));
				ranks.Add(rank);
			}
			Inspector(g.GetComponent<RankBadge>(), "ranks", ranks);
		};
		Wiring.Extras["BattleResultsPopup.itemPrefab"] = g => g.AddComponent<UIBattleResultItem>();
		Wiring.Extras["UIBattleResultItem.consumablePrefab"] = g => g.AddComponent<UIConsumableItem>();
		Wiring.Lengths["UIBattleResultItem.resultIcons"] = 2;
		Wiring.Extras["BossPopup.scroll"] = g =>
		{
			ScrollRect scroll = g.GetComponent<ScrollRect>();
			g.transform.parent.GetComponent<BossPopup>().content = scroll.content = Child<RectTransform>(g, "content");
		};
		// The fight button calls the parent BossPopup's ExecuteFight.
		Wiring.Extras["BossPopup.fightButton"] = g => g.GetComponent<Button>().onClick.AddListener(g.transform.parent.GetComponent<BossPopup>().ExecuteFight);
		Wiring.Extras["BossPopup.bracketPrefab"] = g => g.AddComponent<UIBossLeaderboardBracket>().gradientMats = new Material[2];
		Wiring.Extras["UIBossLeaderboardBracket.scoreItemPrefab"] = g => g.AddComponent<UIBossLeaderboardItem>();
		Wiring.Lengths["OptionsPopup.languages"] = 2;
		// "OptionsPopup.sound" yields keys "OptionsPopup.soundButtonON" and
		// "OptionsPopup.soundButtonOFF" with texts "sound: on" and "sound: off".
		foreach (string option in new[] { "OptionsPopup.sound", "OptionsPopup.music", "OptionsPopup.battery", "DebugPopup.chests", "DebugPopup.levels" })
		{
			Caption(option + "ButtonON", option.Split('.')[1] + ": on");
			Caption(option + "ButtonOFF", option.Split('.')[1] + ": off");
		}
		Caption("CurrencyBar.debugChests", "debug chests");
		Caption("OptionsPopup.faceButtonFB", "face: picture");
		Caption("OptionsPopup.faceButtonCharacter", "face: character", g => g.AddComponent<Button>());
		Caption("OptionsPopup.fbStatus", "facebook: connected");
		Wiring.Extras["OptionsPopup.facebook"] = g =>
		{
			g.AddComponent<Image>();
			g.transform.parent.GetComponent<OptionsPopup>().facebookState = Child<Text>(g, "facebookState");
		};
		// The edited text is ignored; the popup's handler is looked up on the parent each time
		// editing ends.
		Wiring.Extras["OptionsPopup.nicknameField"] = g => NickField(g).onEndEdit.AddListener(_ => g.transform.parent.GetComponent<OptionsPopup>().OnNicknameInputEndEdit());
		Wiring.Extras["NameChangePopup.nicknameField"] = g => NickField(g).onEndEdit.AddListener(_ => g.transform.parent.GetComponent<NameChangePopup>().OnNicknameInputEndEdit());
	}

	// The object made for that field shows a text.
	static void Caption(string key, string text, System.Action<GameObject> more = null) => Wiring.Extras[key] = g =>
	{
		// Any extra setup runs after the text is set.
		g.AddComponent<Text>().text = text;
		more?.Invoke(g);
	};

	static InputField NickField(GameObject g)
	{
		InputField field = g.GetComponent<InputField>();
		// The field shows its text through a "Text" child.
		field.textComponent = Child<Text>(g, "Text");
		return field;
	}
}
