using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every popup. PopupManager activates the object, sets its data and calls Show; the show
/// animation ends a frame later. Hide fades the popup out and then hands the screen back to the
/// manager, so the next queued popup can appear.
/// </summary>
public class PopupTemplate : MonoBehaviour
{
    const float hideTime = 0.25f;
    const float canHideDelay = 0.5f;

    [SerializeField]
    protected Animator myAnimator;
    protected PopupData popupData;
    // Set by IE_DelayCanHide and left set (closing may unlock again); clearing it keeps closing locked when the delay ends.
    protected bool wasDelayed;

    private bool hiding;

    public GameObject MyGameObject
    {
        get { return gameObject; }
    }

    public void SetData(PopupData data)
    {
        popupData = data;
    }

    public virtual void Show()
    {
        hiding = false;
        StartCoroutine(IE_Show());
    }

    IEnumerator IE_Show()
    {
        yield return null;
        if (!hiding)
            ShowAnimationComplete();
    }

    public virtual void ShowAnimationComplete()
    {
    }

    /// <summary>
    /// Safe to call more than once: only the first call hides.
    /// </summary>
    public virtual void Hide()
    {
        if (hiding)
            return;
        hiding = true;

        if (PopupManager.Instance.GetActualPopup == this)
            PopupManager.Instance.HidePopupCallback();

        if (gameObject.activeInHierarchy)
            StartCoroutine(IE_Hide());
        else
            DeactivateGameObject();
    }

    IEnumerator IE_Hide()
    {
        yield return new WaitForSeconds(hideTime, true);
        DeactivateGameObject();
    }

    public virtual void DeactivateGameObject()
    {
        hiding = false;
        PopupManager manager = PopupManager.Instance;
        if (manager.GetActualPopup == this)
        {
            manager.TryClearActualPopup(this);
            manager.IsShowingPopUp = false;
        }
        gameObject.SetActive(false);
    }

    // Selects the fight and leaves the popup for its unit pick, as the tournament list's Play does.
    protected void PlayFight(int area, int tournament)
    {
        Singleton<GameSettings>.Instance.SelectArea(area);
        Singleton<GameSettings>.Instance.SelectTournament(tournament);
        UnitSelectionScreen us = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (us != null)
            us.lastArea = -2;
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
        Hide();
    }

    protected IEnumerator IE_DelayCanHide()
    {
        wasDelayed = true;
        yield return new WaitForSeconds(canHideDelay, true);
        if (wasDelayed)
            PopupManager.Instance.CanHide = true;
    }
}
