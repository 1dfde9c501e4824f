/*
 * Relays OnChestDrop and OnChestThrow calls, received by name, to UnityEvents set on the
 * component.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChestEventPropagator : MonoBehaviour
{
	public UnityEvent onChestDrop;
	public UnityEvent onChestThrow;

	void OnChestDrop()
	{
		onChestDrop.Invoke();
	}

	void OnChestThrow()
	{
		onChestThrow.Invoke();
	}
}
