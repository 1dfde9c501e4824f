/*
 * Serializable chest definition: key and gem prices, minimum and maximum ranges for coins, gems,
 * consumables and each card rarity, and a list of per-area rates.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct ChestData 
{
	public int id;

	public int keysPrice;
	public int gemsPrice;

	public int coinsMin;
	public int coinsMax;
	public int gemsMin;
	public int gemsMax;
	public int consumabesMin;
	public int consumablesMax;

	public int commonMin;
	public int commonMax;
	public int rareMin;
	public int rareMax;
	public int epicMin;
	public int epicMax;

	public int mpMin;
	public int mpMax;

	public List<float> areaRates;
}
