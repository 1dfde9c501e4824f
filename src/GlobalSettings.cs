/*
 * Serializable global tuning: key-to-diamond rate, coin generation interval, challenge timings,
 * skip price and a commercial break threshold.
 */
using System;

[Serializable]
public struct GlobalSettings
{
	public int keyToDiamonds;
	public int coinsGenerateSeconds;
	public int mainChallengeTime;
	public int mainChallengeWaiting;
	public int fbChallengeTime;
	public int mainChallengeSkipPrice;
	public int commercialBreakAfter;
}
