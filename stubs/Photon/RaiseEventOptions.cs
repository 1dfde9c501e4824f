// Stand-in for PUN classic's RaiseEventOptions: the receivers of PhotonNetwork.RaiseEvent.
public class RaiseEventOptions
{
	public ReceiverGroup Receivers;
}
