/*
 * Registers Wiring extras for multiplayer: controls screen labels, round choices, the lobby's
 * player panels and the players' follow labels in battle. The follow labels and lobby fields are
 * reached by reflection through Field.
 */
using UnityEngine;
using UnityEngine.UI;

// Multiplayer: the lobby's two player panels, the controls screen and the local players' labels in battle.
public static partial class Scenes
{
	static partial void MultiplayerWiring()
	{
		Wiring.Extras["UIControlsSelect.joyButtonON"] = g => Label(g, "Controls: joystick");
		Wiring.Extras["UIControlsSelect.joyButtonOFF"] = g => Label(g, "Controls: buttons");
		Wiring.Lengths["UIControlsSelect.roundsSelection"] = 2;
		// Each follow label reads "P1" or "P2" and is moved under the GameController's mpInfo
		// object.
		foreach (string p in new[] { "p1", "p2" })
			Wiring.Extras["GameController." + p + "Follow"] = g =>
			{
				Label(g, p.ToUpper());
				GameController gc = g.transform.parent.GetComponent<GameController>();
				var mpInfo = (GameObject)Field(gc, "mpInfo").GetValue(gc);
				g.transform.SetParent(mpInfo.transform, false);
			};
		Wiring.Extras["LobbyPlayer.rank"] = BattleBadge;
		Wiring.Extras["UILobby.searchingGO"] = g =>
		{
			Label(g, "Searching for an opponent");
			UILobby lobby = g.transform.parent.GetComponent<UILobby>();
			// Each lobby side gets a child named after its field, holding that player's name,
			// rank, unit image and canvas group.
			foreach (string side in new[] { "localPlayer", "remotePlayer" })
			{
				var p = (UILobby.LobbyPlayer)Field(lobby, side).GetValue(lobby);
				Nest(Child<Transform>(lobby.gameObject, side).gameObject, p.name, p.rank, p.unitImage, p.canvasGroup);
			}
		};
	}
}
