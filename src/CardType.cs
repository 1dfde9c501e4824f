/// <summary>
/// Card categories numbered from zero; Count equals the number of categories declared before it.
/// </summary>
public enum CardType
{
	Common = 0,
	Rare,
	Epic,
	Consumable,
	Coins,
	Gems,
	Multiplayer,
	Count
}
