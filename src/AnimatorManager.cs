using UnityEngine;

/// <summary>
/// Owns a fighter's Animator; online the remote fighter gets a manual controller through it.
/// </summary>
public class AnimatorManager : MonoBehaviour {

	Animator								animator;

	public void SetAnimatorController(RuntimeAnimatorController controller){
		if (animator == null) animator = GetComponentInChildren<Animator> ();
		if (animator != null) animator.runtimeAnimatorController = controller;
	}
}
