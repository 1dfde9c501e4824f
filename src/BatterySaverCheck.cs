/*
 * Deactivates its game object on load whenever the battery saver option is on.
 */
using UnityEngine;

public class BatterySaverCheck : MonoBehaviour
{
	private void Awake()
	{
		if(GameSettings.Instance.saveData.options.batterySaver)
		{
			gameObject.SetActive(false);
		}
	}
}
