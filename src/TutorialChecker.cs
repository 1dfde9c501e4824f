using UnityEngine;
using UnityEngine.UI;

public class TutorialChecker : MonoBehaviour
{
	public Image imageToDisable;

	private TutorialManager tutMan;

	// Use this for initialization
	void Start ()
	{
		tutMan = FindObjectOfType<TutorialManager>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Only disables; the image is never re-enabled here when the tutorial ends.
		if (tutMan != null && tutMan.isActive)
		{
			imageToDisable.enabled = false;
		}
	}
}
