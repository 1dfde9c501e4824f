using UnityEngine;

/// <summary>
/// Base of the game's single-instance components. Instance is looked up lazily, so it also serves types that
/// do not derive from it (Singleton<Analytics>); it is null while no such object exists.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}
}
