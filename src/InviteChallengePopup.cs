/*
 * Shows an incoming Facebook challenge invite, taken from popupData.customData as a
 * FacebookRequest, with the sender's name, picture and optional time, and lets the player join the
 * sender's lobby or dismiss it. Show locks PopupManager.CanHide so the popup stays up until a
 * button resolves it; cancel and the join callback unlock it again. When a Facebook challenge with
 * more than one participant already exists and is either active or has claimState 0 for this
 * player, the unavailable content replaces the join content.
 */
using UnityEngine;
using UnityEngine.UI;

public class InviteChallengePopup : PopupTemplate 
{
    public Image profilePic;
    public Text name;
    public Text timestamp;
    public Button confirm;

    public GameObject availableContent;
    public GameObject unavailableContent;

    /// <summary>
    /// Set in Show; ExecuteContinue reads its lobbyID, so Show must run before either button.
    /// </summary>
    private FacebookRequest request;

    public override void Show()
    {
        base.Show();

        unavailableContent.SetActive(false);
        availableContent.SetActive(true);

        Singleton<PopupManager>.Instance.CanHide = false;
        this.request = (FacebookRequest)this.popupData.customData;
        this.name.text = request.sender.name;

        if(request.timestamp > 0)
        {
            this.timestamp.enabled = true;
            // request.timestamp is read as a Windows file time and shown in local time; zero or
            // below hides the label.
            this.timestamp.text = System.DateTime.FromFileTime(request.timestamp).ToString();
        }
        else
        { this.timestamp.enabled = false; }

        this.profilePic.enabled = false;
        // sender.id must be a numeric string, since long.Parse throws otherwise.
        Singleton<SocialManager>.Instance.AssignPicture(profilePic, long.Parse(request.sender.id));
        this.profilePic.color = Color.white;

        // Check for existing challenge Facebook
        if(Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook))
        {
            if(Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).participants > 1)
            {
                // Either a still-active challenge or a result this player hasn't claimed
                // (claimState 0) blocks joining a new one.
                if(Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).isActive ||
                    Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Facebook).GetMyPlayerData().claimState == 0)
                {
                    unavailableContent.SetActive(true);
                    availableContent.SetActive(false);
                }
            }
        }
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        // Disabled so a second tap can't send a second join request; JoinCallback re-enables it
        // when no challenge results.
        this.confirm.interactable = false;

        // Send join 
        Singleton<DatabaseHandler>.Instance.RequestJoinChallenge((int)ChallengeType.Facebook, this.request.lobbyID, JoinCallback);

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

    private void JoinCallback()
    {
        // Hiding is unlocked whatever the outcome; success is judged by whether GameSettings now
        // holds a Facebook challenge, and only then is the challenge popup opened.
        Singleton<PopupManager>.Instance.CanHide = true;
        
        if(Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook))
        {
            Singleton<PopupManager>.Instance.ShowChallengePopup(ChallengeType.Facebook);
            base.Hide();
        }
        else
        { this.confirm.interactable = true; }
    }
}
