/*
 * Four bot difficulty levels, numbered from zero and marked serializable.
 */
using System;

[Serializable]
public enum BotLevel
{
	Level1 = 0,
	Level2,
	Level3,
	Level4
}
