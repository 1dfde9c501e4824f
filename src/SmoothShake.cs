using UnityEngine;

/// <summary>
/// While enabled, shakes this object sideways for a moment every few seconds to draw the eye; Activate
/// shakes it at once.
/// </summary>
public class SmoothShake : MonoBehaviour
{
	const float period = 2.5f;
	const float shakeTime = 0.5f;
	const float amplitude = 6f;
	const float speed = 40f;

	Vector3 origin;
	float t;

	void OnEnable()
	{
		origin = transform.localPosition;
		t = shakeTime;
	}

	void OnDisable()
	{
		transform.localPosition = origin;
	}

	public void Activate()
	{
		t = 0f;
	}

	void Update()
	{
		t = (t + Time.unscaledDeltaTime) % period;
		float offset = t < shakeTime ? Mathf.Sin(t * speed) * amplitude * (1f - t / shakeTime) : 0f;
		transform.localPosition = origin + new Vector3(offset, 0f, 0f);
	}
}
