/*
 * Reports this object's current world Y position as ground height, using the transform cached in
 * Awake.
 */
using UnityEngine;

public class GroundLevel : Singleton<GroundLevel>
{
    private Transform myTransform;

    public float groundLevel
    {
        get { return myTransform.position.y; }
    }

    void Awake()
    {
        this.myTransform = this.transform;
    }
}
