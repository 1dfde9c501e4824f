/*
 * Shows an incoming Facebook multiplayer invite from popupData.customData with the sender's name,
 * picture and optional time. Accepting stores the request's room name on PhotonController and
 * starts the online multiplayer flow from the multiplayer select screen; declining moves on to the
 * next app request. Show locks PopupManager.CanHide, and both buttons unlock it before hiding.
 */
using UnityEngine;
using UnityEngine.UI;

public class MpInvitePopup : PopupTemplate 
{
    public Image profilePic;
    public Text name;
    public Text timestamp;
    public Button confirm;

    public GameObject availableContent;

    private FacebookRequest request;

    public override void Show()
    {
        base.Show();

        availableContent.SetActive(true);

        Singleton<PopupManager>.Instance.CanHide = false;
        this.request = (FacebookRequest)this.popupData.customData;
        this.name.text = request.sender.name;

        if(request.timestamp > 0)
        {
            this.timestamp.enabled = true;
            // The timestamp is read as a Windows file time and shown in local time; zero or below
            // hides the label.
            this.timestamp.text = System.DateTime.FromFileTime(request.timestamp).ToString();
        }
        else
        { this.timestamp.enabled = false; }

        this.profilePic.enabled = false;
        // sender.id must be a numeric string, since long.Parse throws otherwise.
        Singleton<SocialManager>.Instance.AssignPicture(profilePic, long.Parse(request.sender.id));
        this.profilePic.color = Color.white;
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        this.confirm.interactable = false;

        GoToMultiplayer();
        base.Hide();
    }

    public void ExecuteCancel()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        Singleton<SocialManager>.Instance.PopNextAppRequest();
        base.Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        base.Hide();
    }

    private void GoToMultiplayer()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        Hide();
        
        // Get screen
        if (Singleton<UIScreenController>.Instance != null)
        {
            UILobby lobbyScreen = Singleton<UIScreenController>.Instance.currentScreen as UILobby;
            if (lobbyScreen != null)
            {
                // When the lobby screen is current, any live Photon connection is dropped before
                // the invited room is sought.
                if (PhotonNetwork.connected)
                {
                    PhotonController.Instance.Disconnect();
                }
            }
            
            UIMultiplayerSelect screen = Singleton<UIScreenController>.Instance.GetScreen<UIMultiplayerSelect>(UIScreenType.MultiplayerSelect);

            if (screen != null)
            {
                // Set first, so the room name is in place when OnOnlineMultiplayerClicked runs.
                PhotonController.Instance.roomNameWaiting = request.roomName;
                screen.OnOnlineMultiplayerClicked();
            }
        }
    }
}
