/// <summary>
/// Enum with one member, FB_ONLY, fixed at 1.
/// </summary>
public enum FaceType
{
	FB_ONLY = 1
}
