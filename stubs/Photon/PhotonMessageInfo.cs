// Stand-in for PUN classic's PhotonMessageInfo, handed with the state being read; the game reads none of it.
public struct PhotonMessageInfo
{
}
