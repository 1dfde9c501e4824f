/*
 * Holds the menu's music and effect clips as inspector-assigned AudioItems that other scripts
 * reach through the singleton. On Start it hands the music to AudioManager, and PlayDefaultClick
 * plays the button tap.
 */
using UnityEngine;

public class AudioMenu : Singleton<AudioMenu>
{
	[Header("Music")]
	public AudioItem music;

	/// <summary>
	/// Other classes, such as Card and ChestSoundController, read these items and pass them to
	/// AudioManager.PlayEffect.
	/// </summary>
	[Header("Effects")]
	public AudioItem buttonTap;
	public AudioItem claimCoins;
	public AudioItem popUp;
	public AudioItem buttonPlay;
	public AudioItem chestStep;
	public AudioItem chestUhm;
	public AudioItem chestDrop;
	public AudioItem chestKick;
	public AudioItem chestCard;
	public AudioItem chestCardRare;
	public AudioItem coinCollect;
	public AudioItem tourneyWin;
	public AudioItem upgrade;
	public AudioItem buy;
	public AudioItem noMoney;
	public AudioItem charLevelUp;
	public AudioItem cardSpawn1;
	public AudioItem cardSpawn2;
	public AudioItem cardSpawn3;
	public AudioItem cardSpawn4;
	public AudioItem collectChest;
	public AudioItem championshipWin;

	void Start ()
	{
		Singleton<AudioManager>.Instance.PlayMusic(music);
	}

	public void PlayDefaultClick()
	{
		Singleton<AudioManager>.Instance.PlayEffect(buttonTap);
	}
}
