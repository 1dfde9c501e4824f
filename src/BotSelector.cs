using UnityEngine;

/// <summary>
/// Holds the row of GameSettings.botSettingsData for the bot's level (0-based, up to 10).
/// </summary>
public class BotSelector : MonoBehaviour {

	public BotSettingsData					settings;

	public void SetBotLevel(int level){
		BotSettingsData[] all = GameSettings.Instance.botSettingsData;
		if (all != null && all.Length > 0) {
			settings = all [Mathf.Clamp (level, 0, all.Length - 1)];
		}
	}
}
