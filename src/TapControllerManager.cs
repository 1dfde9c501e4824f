using UnityEngine;
using System;

/// <summary>
/// Hands fighters to the on-screen controls: single player uses the layout for the unit's control type (with
/// none, the slot of GameController's redTapController) and makes it the redTapController that GameController
/// drives, as local two-player does with Player1; local two-player uses Player1 and Player2. Also holds the
/// animator controller sets by body type.
/// </summary>
public class TapControllerManager : Singleton<TapControllerManager> {

	[Serializable]
	public struct ControllerSlot {
		public ControllerType				type;
		public TapController				controller;
	}

	public ControllerSlot[]					tapControllers;
	public TapController					Player1;
	public TapController					Player2;
	public AnimControllerStruct				middleSkinnyControllers;
	public AnimControllerStruct				fatControllers;

	public void SetControlledUnit(BaseUnit unit){
		int used = Array.FindLastIndex (tapControllers, s => s.type == unit.controllerType);
		if (used < 0) {
			used = Array.FindIndex (tapControllers, s => s.controller == GameController.Instance.redTapController);
		}

		for (int i = 0; i < tapControllers.Length; i++) {
			tapControllers [i].controller.gameObject.SetActive (i == used);
		}
		tapControllers [used].controller.controlledUnit = unit;
		GameController.Instance.redTapController = tapControllers [used].controller;
	}

	public void SetPlayer1ControlledUnit(BaseUnit unit){
		for (int i = 0; i < tapControllers.Length; i++) {
			tapControllers [i].controller.gameObject.SetActive (false);
		}
		Player1.gameObject.SetActive (true);
		Player1.controlledUnit = unit;
	}

	public void SetPlayer2ControlledUnit(BaseUnit unit){
		Player2.gameObject.SetActive (true);
		Player2.controlledUnit = unit;
	}
}
