// Stand-in for PUN classic's DisconnectCause: why a connection was lost (OnConnectionFail).
public enum DisconnectCause
{
	ExceptionOnConnect,
	DisconnectByServerTimeout
}
