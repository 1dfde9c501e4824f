using UnityEngine;

public interface IPunPrefabPool
{
	/// <summary>Called to instantiate a prefab.</summary>
	/// <param name="prefabId">The id of this prefab.</param>
	/// <param name="position">The position for this instance.</param>
	/// <param name="rotation">The rotation for this instance.</param>
	GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

	/// <summary>
	/// Pairs with Instantiate; objects it handed out should come back through here.
	/// </summary>
	void Destroy(GameObject gameObject);
}
