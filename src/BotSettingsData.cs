using System;

// A row of botSettings.dat.
[Serializable]
public struct BotSettingsData
{
}
