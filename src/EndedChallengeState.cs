using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The ended state of a challenge in ChallengePopup: the player's final place and the claim of the
/// challenge reward (request 33), whose amounts it shows until the player continues.
/// </summary>
public class EndedChallengeState : MonoBehaviour
{
    public Text place;
    public Button claimButton;

    [Header("Reward")]
    public GameObject rewardGroup;
    public Text coins;
    public Text gems;
    public Text keys;
    public Text exp;

    private ChallengeType type;

    /// <summary>
    /// True from the claim until the player continues from the reward.
    /// </summary>
    public bool IsClaiming { get; private set; }

    // A claim left unfinished when the popup closes is dropped.
    void OnDisable()
    {
        IsClaiming = false;
    }

    public void Init(ChallengeType type, ChallengeData data)
    {
        this.type = type;
        // The players come sorted by score, so the index is the place.
        place.text = (data.MyPlayerDataIndex() + 1) + "/" + data.participants;
        claimButton.interactable = data.GetMyPlayerData().claimState == 0;
        rewardGroup.SetActive(false);
    }

    public void ExecuteClaim()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        claimButton.interactable = false;
        IsClaiming = true;
        Singleton<DatabaseHandler>.Instance.RequestChallengeReward((int)type, this);
    }

    public void EnableButton()
    {
        claimButton.interactable = true;
    }

    public void ShowReward(Dictionary<string, int> reward)
    {
        coins.text = reward["coins"].ToString();
        gems.text = reward["gems"].ToString();
        keys.text = reward["keys"].ToString();
        exp.text = reward["exp"].ToString();
        rewardGroup.SetActive(true);
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        IsClaiming = false;
        rewardGroup.SetActive(false);
        Singleton<PopupManager>.Instance.challengePopup.RefreshChallengesData();
    }
}
