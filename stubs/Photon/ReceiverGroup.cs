// Stand-in for PUN classic's ReceiverGroup: who gets a raised event.
public enum ReceiverGroup
{
	Others,
	All,
	MasterClient
}
