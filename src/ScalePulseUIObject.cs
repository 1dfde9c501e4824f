using UnityEngine;

/// <summary>
/// While enabled, pulses this object's scale, one beat per pulseDuration; with a totalDuration above 0 it
/// stops (and disables itself) after that long.
/// </summary>
public class ScalePulseUIObject : MonoBehaviour
{
	public float pulseDuration = 0.35f;
	public float totalDuration;

	const float pulseScale = 0.15f;

	Vector3 origin;
	float t;

	void OnEnable()
	{
		origin = transform.localScale;
		t = 0f;
	}

	void OnDisable()
	{
		transform.localScale = origin;
	}

	void Update()
	{
		t += Time.unscaledDeltaTime;
		if (totalDuration > 0f && t >= totalDuration)
		{
			enabled = false;
			return;
		}
		transform.localScale = origin * (1f + pulseScale * Mathf.Sin(Mathf.PI * (t % pulseDuration) / pulseDuration));
	}
}
