/// <summary>
/// Object ownership modes: fixed, takeover, or by request.
/// </summary>
public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request,
}
