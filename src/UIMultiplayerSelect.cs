/*
 * Multiplayer mode picker. Each button sets the mode flags and selection in GameSettings, points
 * the currency bar's back button at this screen, and moves on to unit selection. Show resets the
 * friend-invite flag, sends the back button to the world map, and prints the online player count.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIMultiplayerSelect : UIScreen
{
	[SerializeField]
	private Text _onlineText;

    public override void Show()
    {
        base.Show();

		Singleton<GameSettings>.Instance.invitedFriendToMultiplayer = false;

        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() => {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
        });

		_onlineText.text = ScriptLocalization.Get("onlinePlayers") + " " + Singleton<GameSettings>.Instance.playersOnline.ToString();
    }

    public void OnLocalMultiplayerClicked()
    {
        // Local play selects tournament 0 but no area, unlike the online path.
        Singleton<GameSettings>.Instance.SelectTournament(0);

		Singleton<GameSettings>.Instance.isLocalMultiplayerGame = true;

        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() => {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.MultiplayerSelect);
        });
        
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
    }

    public void OnOnlineMultiplayerClicked()
    {
        Singleton<GameSettings>.Instance.SelectArea(0);
		Singleton<GameSettings>.Instance.SelectTournament(0);

		Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = true;

        // Back from unit selection now returns here instead of to the world map set in Show.
        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() => {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.MultiplayerSelect);
        });
        
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
    }

	public void OnOnlineWithFriendsClicked()
    {
		// Set before the invite; if InviteToMultiplayer returns false, nothing else happens and
		// the flag stays true until Show resets it.
		Singleton<GameSettings>.Instance.invitedFriendToMultiplayer = true;

        if(Singleton<SocialManager>.Instance.InviteToMultiplayer(Singleton<GameSettings>.Instance.playerData.fbID.ToString()))
        {
            // On success, the room name to wait for is the player's own fbID, and the flow
            // continues as a normal online game.
            PhotonController.Instance.roomNameWaiting = Singleton<GameSettings>.Instance.playerData.fbID.ToString();
            OnOnlineMultiplayerClicked();
        }
    }
}
