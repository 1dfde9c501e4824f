using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One set of on-screen fighting controls (joystick, attack, jump, combo) and the fighter they drive: the
/// joystick walks it every frame, and each button press strikes, jumps or fires its combo while interactable.
/// </summary>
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

	bool									buttonsActive;

	void Awake(){
		attackButton.button.onClick.AddListener (() => Press (attackButton.button, u => u.Attack ()));
		comboButton.button.onClick.AddListener (() => Press (comboButton.button, u => u.Combo ()));
		jump.onClick.AddListener (() => Press (jump, u => u.Jump ()));
	}

	void Press(Button button, Action<BaseUnit> action){
		if (button.interactable && controlledUnit) {
			action (controlledUnit);
		}
	}

	// The joystick held at x (-1 to 1), until moved again; it stays at rest while the buttons are off.
	public void SetJoystick(float x){
		if (buttonsActive) {
			moveX = Mathf.Clamp (x, -1, 1);
		}
	}

	void Update(){
		if (controlledUnit) {
			controlledUnit.Move (moveX);
		}
	}

	public void SetButtonsActiveState(bool state){
		buttonsActive = state;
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
