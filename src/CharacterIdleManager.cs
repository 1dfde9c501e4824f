using UnityEngine;

/// <summary>
/// Drives the Animator of a unit's preview model in the menus: its idle controller (skinny units
/// have their own), a still pose while the unit is locked, and the celebration after a level-up.
/// </summary>
public class CharacterIdleManager : MonoBehaviour
{
	private Animator myAnimator;

	public Animator MyAnimator
	{
		get
		{
			if (myAnimator == null)
				myAnimator = GetComponent<Animator>();
			return myAnimator;
		}
	}

	/// <summary>
	/// Keeps an override built on the same controller in place, so a special-move preview started
	/// just before (UpgradeScreen.ComboUnitAnimation) is not cut off.
	/// </summary>
	public void SetController(RuntimeAnimatorController controller)
	{
		RuntimeAnimatorController current = MyAnimator.runtimeAnimatorController;
		AnimatorOverrideController currentOverride = current as AnimatorOverrideController;
		if (current != controller && (currentOverride == null || currentOverride.runtimeAnimatorController != controller))
			MyAnimator.runtimeAnimatorController = controller;
	}

	public void SetSkinnyType()
	{
		MyAnimator.SetBool("Skinny", true);
	}

	public void SetActive(bool state)
	{
		MyAnimator.enabled = state;
	}

	public void PlayCelebrationAnimation()
	{
		MyAnimator.SetTrigger("Celebrate");
	}
}
