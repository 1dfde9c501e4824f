using UnityEngine;

/// <summary>
/// Sits on a unit's preview model in the menus, which has no fighting components, as the receiver
/// of the animation events in its combo clips; there is nothing to do with them there.
/// </summary>
public class DummyComboReceiver : MonoBehaviour
{
}
