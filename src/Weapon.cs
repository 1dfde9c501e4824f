using UnityEngine;

/// <summary>
/// A fighter's weapon. TutorialGuide keeps its aiming guide on during the battle tutorial.
/// </summary>
public class Weapon : MonoBehaviour {

	public bool TutorialGuide { get; set; }
}
