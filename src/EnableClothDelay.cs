/*
 * Enables a Cloth once delay seconds have passed since Start, then removes this component.
 */
using UnityEngine;

public class EnableClothDelay : MonoBehaviour
{
    public Cloth myCloth;

    public float delay;

	void Start ()
    {
        // Turns the relative delay into an absolute time to compare with Time.time.
        delay += Time.time;
	}
	
	void Update ()
    {
	    if(delay < Time.time)
        {
            myCloth.enabled = true;
            Destroy(this);
        }
	}
}
