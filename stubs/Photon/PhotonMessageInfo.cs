// Stand-in for PUN classic's PhotonMessageInfo: who sent the state being read.
public struct PhotonMessageInfo
{
	public PhotonMessageInfo(PhotonPlayer sender)
	{
	}
}
