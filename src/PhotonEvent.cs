/// <summary>
/// Byte-coded Photon event codes, which currently hold only LoadLevel, equal to zero.
/// </summary>
public enum PhotonEvent : byte
{
	LoadLevel
}
