/*
 * Input controller schemes, and a serializable pair of default and manual animator controllers.
 */
using UnityEngine;

public enum ControllerType 
{
	Standard = 0,
	JoyWalk,
	JoyLean,
	JoyLeanWalk,
	ArrWalk,
	ArrLean,
	ArrLeanWalk,
	JoyWalkSwing
}


[System.Serializable]
public struct AnimControllerStruct
{
	public RuntimeAnimatorController defaultController;
	public RuntimeAnimatorController manualController;
}
