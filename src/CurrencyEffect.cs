using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A coin, gem or key icon that flies from where it was made to its counter, then is gone.
/// </summary>
public class CurrencyEffect : MonoBehaviour
{
	// One per Currency value.
	public GameObject[] icons;

	const float flightTime = 0.6f;

	public void Play(Currency type, Transform target, Action onDone)
	{
		for (int i = 0; i < icons.Length; i++)
		{
			icons[i].SetActive(i == (int)type);
		}
		StartCoroutine(IE_Fly(target, onDone));
	}

	IEnumerator IE_Fly(Transform target, Action onDone)
	{
		Vector3 start = transform.position;
		for (float t = 0f; t < flightTime; t += Time.deltaTime)
		{
			transform.position = Vector3.Lerp(start, target.position, Mathf.SmoothStep(0f, 1f, t / flightTime));
			yield return null;
		}
		transform.position = target.position;
		if (onDone != null)
		{
			onDone();
		}
		Destroy(gameObject);
	}
}
