/*
 * Shows the offer to unlock one chest. Show loads the chest art and then picks a payment path:
 * keys if the player holds at least the key price, otherwise diamonds for the missing keys at the
 * globals exchange rate. On the first display ever, a one-time tutorial runs and is recorded in
 * save data. While it runs, popup hiding and the "later" button stay locked until the player
 * confirms. A free-keys panel appears only outside the tutorial, when a rewarded ad is ready and
 * keys fall short. Confirming sends the reward request and hides the popup; declining only hides
 * it.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ChestUnlockPopup : PopupTemplate
{
    public Image chestImage;
    public Text description;
    public GameObject unlockWithKeys;
    public GameObject unlockWithDiamonds;
    public Text keysPrice;
    public Text diamondsPrice;
    public Button later;

    [Header("Tutorial")]
    public GameObject unlockTutorialGO;
    public GameObject unlockHandTutorial;
    public TweenScale unlockScale;
    public Animation unlockClickAnimation;

    [Header("Second popup")]
    public GameObject bgFreeKeys;
    public Button okButton;
    public Button freeButton;

    /// <summary>
    /// Passed with the chest reward request; Initialize resets it to 0 on every show.
    /// </summary>
    private int currencyType;
    private bool bossChest;

    /// <summary>
    /// True from ShowUnlockTutorialText until HideUnlockTutorial; it suppresses the free-keys panel
    /// and makes ExecuteYes tear the tutorial down.
    /// </summary>
    private bool isTutorialActive = false;

    public override void Show()
    {
        base.Show();
        Initialize();
    }

    public void Initialize()
    {
        chestImage.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex((int)popupData.chestType), typeof(Sprite)) as Sprite;
        currencyType = 0;

        // Both tutorial objects are switched off first, so a reused popup starts without them;
        // only the first-ever show turns them back on.
        unlockTutorialGO.SetActive(false);
        unlockHandTutorial.SetActive(false);
        // ShowUnlockTutorialText sets this flag itself, so the branch runs once per save.
        if (!Singleton<GameSettings>.Instance.saveData.chestUnlockPopupShowed) {
            ShowUnlockTutorialText();
        }

        // The key path needs a positive key price; a price of 0 falls through to the diamond
        // branch.
        if (popupData.keys > 0 && Singleton<GameSettings>.Instance.playerData.keys >= popupData.keys)
        {
            description.text = ScriptLocalization.Get("chestUnlockTitle");
            keysPrice.text = popupData.keys.ToString();
            unlockWithKeys.SetActive(true);
            unlockWithDiamonds.SetActive(false);
        }
        else
        {
            // Fractional keys round down: price 5 with 3.7 held gives floor 3, so 2 keys are
            // missing and the diamond price is 2 × keyToDiamonds.
            int missingKeys = popupData.keys - Mathf.FloorToInt(Singleton<GameSettings>.Instance.playerData.keys);
            // The "pay the rest" line is appended only when the player already holds some keys.
            description.text = string.Format(ScriptLocalization.Get("missingKeys"), missingKeys.ToString()) + ((Singleton<GameSettings>.Instance.playerData.keys > 0) ? "\n" + ScriptLocalization.Get("missingKeysPayRest") : string.Empty);

            diamondsPrice.text = (missingKeys * Singleton<GameSettings>.Instance.globals.keyToDiamonds).ToString();
            unlockWithKeys.SetActive(false);
            unlockWithDiamonds.SetActive(true);
        }

        bgFreeKeys.transform.localScale = Vector3.one;
        bgFreeKeys.GetComponent<KeysPopup>().Initialize(false);

        // Initialize runs the tutorial check before this line, so on the first show both the saved
        // flag and isTutorialActive are true and the panel stays hidden.
        if (Singleton<GameSettings>.Instance.freeKeyAds > 0 && Singleton<AdsController>.Instance.IsRewardedAdsReady() && Singleton<GameSettings>.Instance.saveData.chestUnlockPopupShowed && !isTutorialActive && Singleton<GameSettings>.Instance.playerData.keys < popupData.keys) {
            bgFreeKeys.SetActive(true);
        } else {
            bgFreeKeys.SetActive(false);
        }
    }

    public void ExecuteYes()
    {
        Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(popupData.areaIndex, currencyType, (int)popupData.chestCategory, (int)popupData.chestType);
        Analytics.Instance.logPurchaseEvent("chest unlock", Currency.keys, popupData.keys, "chest_unlock");

        // The tutorial state is undone before Hide, which sets CanHide back to true and makes the
        // "later" button usable again.
        if (isTutorialActive) {
            HideUnlockTutorial();
        }

        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
    }

    public void ExecuteNo()
    {
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
    }

    public void ShowUnlockTutorialText() {
        // Set back to true only in HideUnlockTutorial.
        Singleton<PopupManager>.Instance.CanHide = false;

        unlockHandTutorial.SetActive(true);
        unlockClickAnimation.Play();
        
        unlockTutorialGO.SetActive(true);
        unlockScale.PlayForward();

        later.interactable = false;

        isTutorialActive = true;

        // The flag is saved at once, so the tutorial will not repeat even if the player leaves
        // without unlocking.
        Singleton<GameSettings>.Instance.saveData.chestUnlockPopupShowed = true;
        Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
        Singleton<GameSettings>.Instance.SaveAll();

    }

    public void HideUnlockTutorial() {
        unlockHandTutorial.SetActive(false);
        // Reverses the scale tween started in ShowUnlockTutorialText instead of deactivating
        // unlockTutorialGO.
        unlockScale.PlayReverse();

        Singleton<PopupManager>.Instance.CanHide = true;

        isTutorialActive = false;
        later.interactable = true;
    }

    public override void Hide()
    {
        base.Hide();
        Debug.Log("Hiding");
    }
}
