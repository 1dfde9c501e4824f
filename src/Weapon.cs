using UnityEngine;

// A fighter's weapon. TutorialGuide keeps its aiming guide on during the battle tutorial.
public class Weapon : MonoBehaviour {

	public bool TutorialGuide { get; set; }
}
