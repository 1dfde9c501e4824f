/*
 * Shakes the attached camera by jittering its position inside a circle of radius shakeStrength,
 * then puts it back at its start position. Only one shake runs at a time; further calls are
 * ignored until it ends.
 */
using UnityEngine;
using System.Collections;

public class CameraShake : Singleton<CameraShake>
{
	new Camera camera;
	Coroutine shakeCoroutine = null;

	public bool shake = false;

	[Header("ShakeAttributes")]
	public float shakeStrength = 1;
	public float shakeDuration = 0.2f;
	public float timeBetween = 0.1f;

	void Awake ()
	{
		camera = this.GetComponent<Camera>();
	}

	[ContextMenu("Shake")]
	public void Shake(float delay = 0f)
	{
		if(shakeCoroutine == null)
		{
			shakeCoroutine = StartCoroutine(IE_Shake(delay));
		}
	}

	IEnumerator IE_Shake(float delay)
	{
		WaitForEndOfFrame wf = new WaitForEndOfFrame();

		WaitForSeconds wfs = new WaitForSeconds(timeBetween, true);

		Vector3 origPos = camera.transform.position;

		float t = 0;

		if(delay > 0)
		{
			yield return new WaitForSeconds(delay, true);
		}

		while(true)
		{
			// Holds the shake while the game is paused, checking again each frame.
			while(GameStateManager.GamePaused.Value == true)
			{
				yield return wf;
			}

			if(t > shakeDuration)
			{
				break;
			}

			// t grows by one frame's deltaTime per step while each step waits timeBetween; with
			// 0.016 s frames and the defaults, 13 steps run before t exceeds 0.2.
			t += Time.deltaTime;

			Vector2 rand = Random.insideUnitCircle * shakeStrength;

			camera.transform.position = origPos + new Vector3(rand.x, rand.y, 0f);

			yield return wfs;
		}
		camera.transform.position = origPos;

		// Clearing the handle lets the next Shake call start a new shake.
		shakeCoroutine = null;

		yield return null;
	}

	void Update()
	{
		// Setting shake true, for example in the Inspector, triggers one shake and resets the
		// flag.
		if(shake)
		{
			shake = false;
			Shake();
		}
	}
}
