/*
 * Shows one time-limited deal banner, either the one-time offer or the starter pack. Show opens
 * that deal's popup the first time its GameSettings flag allows, plays the banner's intro tween,
 * reloads in-app products and writes the discount. Update then hides the banner once its deal
 * expires or is claimed, and refreshes its countdown from GetRemainingTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class DealController : MonoBehaviour
{
    [System.Serializable]
    public struct DealRefs
    {
        public GameObject content;
        public TweenPosition showTween;
        public Text dealTimerText;
        public Text dealPercent;

        public void SetContentActive(bool active)
        {
            content.SetActive(active);
        }
    }

    public enum DealType
    {
        OneTimeOffer,
        StarterPack,
        None
    }

    /// <summary>
    /// Indexed by (int)DealType, so element 0 is the one-time offer and element 1 is the starter
    /// pack.
    /// </summary>
    public DealRefs[] deals;

    private DealType activeDeal = DealType.None;

    public DealType ActiveDeal
    {
        get
        {
            return activeDeal;
        }
    }

    void Awake()
    {
        // Starts every banner hidden, with its tween reset to the start.
        for (int i = 0; i < deals.Length; i++)
        {
            deals[i].SetContentActive(false);
            deals[i].showTween.ResetToStart();
        }
    }

    public void Show(DealType dealType)
    {
        // An active starter pack is never replaced, and showing the deal that is already active
        // does nothing.
        if (activeDeal == DealType.StarterPack)
            return;

        if (dealType == activeDeal)
            return;

        switch (dealType)
        {
            case DealType.OneTimeOffer:
                if (!GameSettings.Instance.showedOneTimeOfferAfterStart)
                {
                    GameSettings.Instance.showedOneTimeOfferAfterStart = true;
                    Singleton<PopupManager>.Instance.ShowOneTimeOfferPopup();
                }
                break;
            case DealType.StarterPack:
                if (!GameSettings.Instance.showedStarterPackAfterStart)
                {
                    GameSettings.Instance.showedStarterPackAfterStart = true;
                    Singleton<PopupManager>.Instance.ShowStarterpackOffer();
                }
                break;
        }

        DealRefs activeDealRef = deals[(int)dealType];
        activeDealRef.SetContentActive(true);
        activeDealRef.showTween.PlayForward(true);
        Singleton<Purchaser>.Instance.ReloadInApps();

        int percent = 0;

        if (dealType == DealType.OneTimeOffer)
        {
            percent = 50;
        }
        else
        {
            // The discount is one minus the price ratio, rounded up: 4.99 against 9.99 gives
            // 50.05, shown as 51%.
            percent = Mathf.CeilToInt((1f - (((float)Singleton<Purchaser>.Instance.starterPackIAP.priceDecimal / (float)Singleton<Purchaser>.Instance.starterPackOriginalIAP.priceDecimal))) * 100f);
        }

        activeDealRef.dealPercent.text = percent.ToString() + "%";
        activeDeal = dealType;
    }

    void Update()
    {
        if (activeDeal == DealType.None)
            return;

        int remainingTime = GetRemainingTime(DealType.StarterPack);

        if (activeDeal == DealType.StarterPack)
        {
            // Hiding the content leaves activeDeal set, so the timer text below keeps updating.
            if (remainingTime <= 0 || GameSettings.Instance.saveData.starterPackClaimed)
            {
                deals[(int)activeDeal].SetContentActive(false);
            }
        }

        remainingTime = GetRemainingTime(DealType.OneTimeOffer);

        if (activeDeal == DealType.OneTimeOffer)
        {
            if (remainingTime <= 0 || GameSettings.Instance.saveData.oneTimeOfferClaimed)
            {
                deals[(int)activeDeal].SetContentActive(false);
            }
        }

        // Hides the shop notification on every frame while a deal is active.
        if (Singleton<UIMenuBar>.Instance.shopNotification.activeSelf)
        {
            Singleton<UIMenuBar>.Instance.shopNotification.SetActive(false);
        }

        remainingTime = GetRemainingTime(activeDeal);
        deals[(int)activeDeal].dealTimerText.text = Functions.FormatToTime(remainingTime, true, false, true);
    }

    public int GetRemainingTime(DealType dealType)
    {
        // Seconds left are the offer's start time plus its duration minus server time, which goes
        // negative once expired; None returns -1.
        if (dealType == DealType.StarterPack)
        {
            return (GameSettings.Instance.saveData.starterPackOfferTime + GameSettings.Instance.starterPackSaleData.duration) - Singleton<TimeManager>.Instance.ServerTime;
        }
        else if (dealType == DealType.OneTimeOffer)
        {
            return (GameSettings.Instance.saveData.oneTimeOfferTime + GameSettings.Instance.oneTimeOfferData.duration) - Singleton<TimeManager>.Instance.ServerTime;
        }

        return -1;
    }
}
