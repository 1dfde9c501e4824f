/*
 * The player's saved settings, held in SaveData.options; sound, music and aiming line start on.
 */
using System;

[Serializable]
public class SL_Options
{
	public bool sound = true;
	public bool music = true;
	public bool aimingLine = true;
	public bool batterySaver;
	public bool debugChests;
	public bool debugLevels;
	public int faceType;
}
