/*
 * One unit's saved state, an element of the SaveData.units array.
 */
using System;

[Serializable]
public class SL_Unit
{
	public int uniqueID;
	public int selectedCombo;
	public bool unlocked;
}
