using UnityEngine;

/// <summary>
/// Holds the battle sound clips, set in the inspector, as AudioMenu does for the menus.
/// </summary>
public class AudioGame : Singleton<AudioGame>
{
	public AudioItem normalStart;
	public AudioItem bossStart;
}
