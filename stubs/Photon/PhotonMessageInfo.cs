// Stand-in for PUN classic's PhotonMessageInfo: who sent the state being read.
public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;

	public PhotonMessageInfo(PhotonPlayer sender)
	{
		this.sender = sender;
	}
}
