using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The burst of reward icons flying to a counter (chest and rank-up screens): one particle system per
/// RewardEffectType, carried to the target. When the icons arrive, onHit runs and the shake's target shakes.
/// </summary>
public class RewardEffectAfterscreen : MonoBehaviour
{
	public ParticleSystem[] effects;

	const int iconCount = 10;
	const float flightTime = 0.8f;

	Afterscreen.Shake shaking;
	Vector3 shakeOrigin;

	// offsetX: the range of the horizontal offset the icons start at.
	public Coroutine Play(RewardEffectType type, Transform target, Afterscreen.Shake shake, Action onHit, ParticleSystem.MinMaxCurve offsetX = default(ParticleSystem.MinMaxCurve))
	{
		return StartCoroutine(IE_Play(effects[(int)type], target, shake, onHit, offsetX));
	}

	IEnumerator IE_Play(ParticleSystem effect, Transform target, Afterscreen.Shake shake, Action onHit, ParticleSystem.MinMaxCurve offsetX)
	{
		effect.transform.localPosition = new Vector3(UnityEngine.Random.Range(offsetX.constantMin, offsetX.constantMax), 0f, 0f);
		effect.Emit(iconCount);
		effect.Play();
		Vector3 start = effect.transform.position;
		for (float t = 0f; t < flightTime; t += Time.deltaTime)
		{
			effect.transform.position = Vector3.Lerp(start, target.position, t / flightTime);
			yield return null;
		}
		effect.Stop();
		if (onHit != null)
		{
			onHit();
		}
		if (shake.target == null)
		{
			yield break;
		}
		shaking = shake;
		shakeOrigin = shake.target.localPosition;
		for (float t = 0f; t < shake.duration; t += Time.deltaTime)
		{
			float strength = shake.strength * (1f - t / shake.duration);
			shake.target.localPosition = shakeOrigin + new Vector3(UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0f);
			yield return null;
		}
		EndShake();
	}

	void EndShake()
	{
		if (shaking.target != null)
		{
			shaking.target.localPosition = shakeOrigin;
		}
		shaking = default(Afterscreen.Shake);
	}

	public void Stop()
	{
		StopAllCoroutines();
		EndShake();
		foreach (ParticleSystem effect in effects)
		{
			effect.Stop();
			effect.Clear();
		}
	}
}
