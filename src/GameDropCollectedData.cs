using System;

/// <summary>
/// What the player picked up in the current match, sent to the server when it ends.
/// </summary>
[Serializable]
public class GameDropCollectedData
{
	public float coinsCollected;
	public float diamonsCollected;
	public float expCollected;
	public float expBonus;
}
