using UnityEngine;
using UnityEngine.UI;
using System;

// One set of on-screen fighting controls (joystick, attack, jump, combo) and the fighter they drive.
public class TapController : MonoBehaviour {

	[Serializable]
	public class ControlButton {
		public Transform					buttonTransform;
		public Button						button;
	}

	public ControlButton					attackButton = new ControlButton();
	public ControlButton					comboButton = new ControlButton();
	public Transform						jumpButton;
	public Button							jump;
	public Transform						joystickBase;

	// Joystick position from -1 (left) to 1 (right).
	[HideInInspector] public float			moveX;
	[HideInInspector] public BaseUnit		controlledUnit;

	public void SetButtonsActiveState(bool state){
		attackButton.button.interactable = state;
		comboButton.button.interactable = state;
		jump.interactable = state;

		if (!state) {
			moveX = 0;
		}
	}

	public void Reset(){
		moveX = 0;
	}

	public void SetAttackButtonState(bool state){
		attackButton.buttonTransform.gameObject.SetActive (state);
	}

	public void SetJumpButtonState(bool state){
		jumpButton.gameObject.SetActive (state);
	}

	public void SetComboButtonState(bool state){
		comboButton.buttonTransform.gameObject.SetActive (state);
	}

	public Transform GetJoystickBase(){
		return joystickBase;
	}
}
