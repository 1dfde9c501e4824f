/// <summary>
/// Numbered as the shop's category tabs and the server's product type.
/// </summary>
public enum ShopItemType
{
	chest = 0,
	coin = 1,
	gem = 2
}
