using UnityEngine;
using System.Collections;

/// <summary>
/// The battle camera. While following it keeps its scene offset from the midpoint of the two fighters;
/// GoToTarget flies it to a camera spot (following off) and ResetCamera brings it back and follows again.
/// </summary>
public class CameraControl : Singleton<CameraControl> {

	public float							followSpeed = 3f;

	public BaseUnit							Player				{ get; set; }
	public BaseUnit							Enemy				{ get; set; }

	Transform								myTransform;
	Camera									cam;
	Vector3									startPosition;
	float									startFieldOfView;
	bool									following = true;
	Coroutine								move;

	void Awake(){
		myTransform = transform;
		cam = GetComponent<Camera> ();
		startPosition = myTransform.position;
		if (cam != null) startFieldOfView = cam.fieldOfView;
	}

	public void SetActive(bool state){
		following = state;
	}

	public void GoToTarget(Transform target, float duration, float fieldOfView){
		following = false;
		Move (target, fieldOfView, duration);
	}

	public void ResetCamera(float duration = 0){
		Move (null, startFieldOfView, duration);
	}

	public void UpdateCameraPos(bool immediate){
		if (!following)
			return;

		Vector3 target = FollowPosition ();
		myTransform.position = immediate ? target : Vector3.Lerp (myTransform.position, target, followSpeed * Time.deltaTime);
	}

	void LateUpdate(){
		UpdateCameraPos (false);
	}

	Vector3 FollowPosition(){
		Vector3 position = startPosition;
		if (Player && Enemy) {
			position.x += (Player.MyTransform.position.x + Enemy.MyTransform.position.x) / 2;
		} else if (Player) {
			position.x += Player.MyTransform.position.x;
		}
		return position;
	}

	void Move(Transform target, float fieldOfView, float duration){
		if (move != null) StopCoroutine (move);
		move = StartCoroutine (IE_Move (target, fieldOfView, duration));
	}

	// A null target means the follow position; following resumes when the camera gets there.
	IEnumerator IE_Move(Transform target, float fieldOfView, float duration){
		following = false;
		Vector3 fromPosition = myTransform.position;
		float fromFieldOfView = cam != null ? cam.fieldOfView : 0;

		for (float t = 0; t < duration; t += Time.deltaTime) {
			Place (Vector3.Lerp (fromPosition, target ? target.position : FollowPosition (), t / duration), Mathf.Lerp (fromFieldOfView, fieldOfView, t / duration));
			yield return null;
		}

		Place (target ? target.position : FollowPosition (), fieldOfView);
		following = target == null;
		move = null;
	}

	void Place(Vector3 position, float fieldOfView){
		myTransform.position = position;
		if (cam != null) cam.fieldOfView = fieldOfView;
	}
}
