/// <summary>
/// Drop kinds (coin, diamond and experience), followed by Count, which equals three.
/// </summary>
public enum DropType
{
	Coin,
	Diamond,
	Exp,

	Count
}
