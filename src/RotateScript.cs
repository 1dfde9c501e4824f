using UnityEngine;

/// <summary>
/// Brings a chest card in: it flies from from to to (world positions) while turning face up.
/// </summary>
public class RotateScript : MonoBehaviour
{
	public Vector3 from;
	public Vector3 to;

	const float duration = 0.6f;

	float t;

	public bool AnimationEnded { get; private set; }

	void Update()
	{
		if (AnimationEnded)
		{
			return;
		}
		t += Time.deltaTime / duration;
		Set(Mathf.Clamp01(t));
		AnimationEnded = t >= 1f;
	}

	void Set(float f)
	{
		transform.position = Vector3.Lerp(from, to, f);
		transform.localRotation = Quaternion.Euler(0f, 180f * (1f - f), 0f);
	}

	public void Skip()
	{
		t = 1f;
		Set(1f);
		AnimationEnded = true;
	}
}
