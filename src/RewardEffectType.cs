/// <summary>
/// RewardEffectAfterscreen.Play indexes its effects array by these values; Count equals the number
/// of kinds.
/// </summary>
public enum RewardEffectType
{
	coin,
	gem,
	exp,
	consumable,
	keys,
	Count
}
