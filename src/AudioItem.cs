using UnityEngine;

/// <summary>
/// One sound as set in the inspector: the clip and how loud it plays. AudioManager plays it.
/// </summary>
[System.Serializable]
public class AudioItem
{
	public AudioClip clip;
	public float volume = 1f;
}
