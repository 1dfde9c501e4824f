// Stand-in for Unity UI Extensions' UnityEngine.UI.Extensions.UI_TweenScale: Play grows the object from nothing to
// its own scale along animCurve over duration seconds; ResetTween puts the scale back.
using System.Collections;

namespace UnityEngine.UI.Extensions
{
	public class UI_TweenScale : MonoBehaviour
	{
		public AnimationCurve animCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		public float duration = 0.5f;

		Vector3 scale;
		bool scaleKnown;

		public void Play()
		{
			ResetTween();
			StartCoroutine(Grow());
		}

		public void ResetTween()
		{
			StopAllCoroutines();
			if (!scaleKnown)
			{
				scale = transform.localScale;
				scaleKnown = true;
			}
			transform.localScale = scale;
		}

		IEnumerator Grow()
		{
			for (float t = 0f; t < duration; t += Time.deltaTime)
			{
				transform.localScale = scale * animCurve.Evaluate(t / duration);
				yield return null;
			}
			transform.localScale = scale;
		}
	}
}
