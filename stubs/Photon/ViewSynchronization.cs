// Stand-in for PUN classic's ViewSynchronization: how a PhotonView sends its observed state.
public enum ViewSynchronization
{
	Off,
	UnreliableOnChange
}
