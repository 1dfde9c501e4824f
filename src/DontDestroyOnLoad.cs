/*
 * Keeps this object across scene loads and immediately destroys every other object with the same
 * tag.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
	void Awake() 
	{
		DontDestroyOnLoad(this);
		GameObject[] objs = GameObject.FindGameObjectsWithTag(gameObject.tag);
		for(int i=0;i<objs.Length;++i)
		{
			if(objs[i] != gameObject)
			{
				DestroyImmediate(objs[i]);
			}
		}
	}
}
