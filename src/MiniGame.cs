/*
 * Mini-game kinds, one each for cage, freeze and tesla.
 */
using UnityEngine;

public enum MiniGame
{
	cage,
	freeze,
	tesla
}
