/// <summary>
/// Play indexes RewardEffectAfterscreen.effects by these kinds' values? No: rarity tiers of
/// content, ordered from Common up to Epic.
/// </summary>
public enum Rarity
{
	Common,
	Rare,
	Epic
}
