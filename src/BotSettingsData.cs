using System;

/// <summary>
/// A row of botSettings.dat: how a bot of that level plays (seconds between its decisions, extra seconds
/// between its strikes, whether it fires combos).
/// </summary>
[Serializable]
public struct BotSettingsData
{
	public float reaction;
	public float attackDelay;
	public bool combos;
}
