/// <summary>
/// Transform serialization choices: position, rotation or scale alone, position with rotation, or
/// all.
/// </summary>
public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}
