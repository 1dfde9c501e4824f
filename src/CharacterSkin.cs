/*
 * Serializable skin entry that links a skin id to a character id, with coin and gem amounts.
 */
using System;

[Serializable]
public struct CharacterSkin
{
	public int id;
	public int charID;
	public int coins;
	public int gems;
}
