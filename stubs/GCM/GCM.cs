// Stand-in for the Unity GCM push plug-in's GCM class: registering for push messages is logged; no token ever comes.
using UnityEngine;

public static class GCM
{
	public static void Register(params string[] senderIds)
	{
		Debug.Log("GCM: register " + string.Join(",", senderIds));
	}
}
