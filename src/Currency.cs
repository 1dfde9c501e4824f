/// <summary>
/// Currencies numbered from zero, with free and none entries after the three currencies.
/// </summary>
public enum Currency
{
	coins = 0,
	gems,
	keys,
	free,
	none
}
