// Stand-in for PUN classic's ReceiverGroup: who gets a raised event (the game sends to all, itself included).
public enum ReceiverGroup
{
	All
}
