// Stand-in for PUN classic's PhotonView: identifies a networked object and the components whose state it syncs.
// A view id is its owner's actor number times PhotonNetwork.MAX_VIEW_IDS plus a running number.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	public int viewID;
	public List<Component> ObservedComponents = new List<Component>();
	public ViewSynchronization synchronization;

	public bool isMine { get { return viewID / PhotonNetwork.MAX_VIEW_IDS == PhotonNetwork.player.ID; } }
}
