/// <summary>
/// Rigidbody serialization choices: velocity only, angular velocity only, or both.
/// </summary>
public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All,
}
