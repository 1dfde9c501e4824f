// Stand-in for the Unity GCM push plug-in's GCM class: registering is logged, and the push service's answer, a
// registration id made from the sender id and this install, is handed to the game as the plug-in hands it on. The
// stand-in's service answers once the player has logged in (the game has saved a pid).
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class GCM
{
	public static void Register(params string[] senderIds)
	{
		Debug.Log("GCM: register " + string.Join(",", senderIds));
		byte[] install = Encoding.UTF8.GetBytes(string.Join(",", senderIds) + "/" + SystemInfo.deviceUniqueIdentifier);
		Answer(Convert.ToHexString(SHA256.HashData(install)).ToLowerInvariant());
	}

	static void Answer(string registrationId) => StandInFrames.Later(() =>
	{
		if (PlayerPrefs.HasKey("pid") && DatabaseHandler.Instance)
			DatabaseHandler.Instance.SaveAndUpdateGCMID(registrationId);
		else
			Answer(registrationId);
	});
}
