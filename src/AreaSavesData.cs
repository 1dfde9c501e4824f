using System;
using System.Collections.Generic;

/// <summary>
/// What saving a lost tournament costs in an area (saves.dat), one price per save type.
/// </summary>
[Serializable]
public struct AreaSavesData
{
	public int area;
	public List<int> saveCost;
	public List<Currency> saveCurrency;

	public Currency GetCurrency(int saveType)
	{
		return saveCurrency[saveType];
	}

	public int GetCost(int saveType)
	{
		return saveCost[saveType];
	}
}
