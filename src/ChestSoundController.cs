/*
 * Plays the chest step, chestUhm and drop effects through AudioManager. Each method first checks
 * that an AudioMenu instance exists, because the clips come from it, and does nothing otherwise.
 */
using UnityEngine;

public class ChestSoundController : MonoBehaviour
{
	void StepSound ()
    {
        if (Singleton<AudioMenu>.Instance != null)
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestStep);
        }
	}

	void UhmSound()
	{
        if (Singleton<AudioMenu>.Instance != null)
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestUhm);
        }
    }

	void DropSound()
	{
        if (Singleton<AudioMenu>.Instance != null)
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestDrop);
        }
    }
}
