using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fighter's floating canvas: follows the unit and shows the damage of its last hit for a moment.
/// </summary>
public class UnitCanvas : MonoBehaviour {

	public Text								damageText;
	public Vector3							offset				= new Vector3(0, 2.5f, 0);
	public float							showTime			= 0.7f;

	Transform								target;
	float									hideTime;

	public void Init(Transform unit){
		target = unit;
		damageText.text = string.Empty;
	}

	public void ShowDamage(float damage){
		damageText.text = Mathf.RoundToInt (damage).ToString ();
		hideTime = Time.time + showTime;
	}

	void LateUpdate(){
		if (target == null) {
			Destroy (gameObject);
			return;
		}

		transform.position = target.position + offset;
		if (Time.time > hideTime) {
			damageText.text = string.Empty;
		}
	}
}
