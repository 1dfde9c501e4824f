using UnityEngine;

// Holds the bot's level (0-based, up to 10) and the matching row of GameSettings.botSettingsData.
public class BotSelector : MonoBehaviour {

	public int								botLevel;
	public BotSettingsData					settings;

	public void SetBotLevel(int level){
		botLevel = level;

		BotSettingsData[] all = GameSettings.Instance.botSettingsData;
		if (all != null && all.Length > 0) {
			settings = all [Mathf.Clamp (level, 0, all.Length - 1)];
		}
	}
}
