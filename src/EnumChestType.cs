/// <summary>
/// Chest sources and chest rarities; each enum ends with a none value.
/// </summary>
public enum ChestType
{
	area,
	boss,
	shop,
	pack,
	challenge,
	mail,
	none
}

public enum ChestRarity
{
	small,
	medium,
	big,
	epic,
	none
}
