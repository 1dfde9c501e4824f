/*
 * Shows the player's coins, gems and keys and eases each displayed number toward the value stored
 * in GameSettings player data. Update runs this every frame, and the keys counter also drives a
 * refill bar from server time and adds a key when the bar fills. Other code can pause each counter
 * for a while, shake an icon, spawn a flying currency effect toward an icon, toggle visibility or
 * input, and install back-button actions that the Escape key also triggers. Pause flags are
 * cleared in Awake and OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CurrencyBar : Singleton<CurrencyBar>
{
    public Camera myCamera;
    public GraphicRaycaster myRaycaster;
    public Image coinsImage;
    public Image gemsImage;
    public Image keysImage;
    public Text coinsText;
    public Text gemsText;
    public Text keysText;
    public RectTransform keysRefill;
    public GameObject gemsNotification;
    public Transform coinsTarget;
    public Transform gemsTarget;
    public Transform keysTarget;
    public Transform currencyEffectPrefab;
    public SmoothShake diamondsShake;
    public ScalePulseUIObject diamondsPulse;
    public Button options;
    public Button back;
    public Button debug;
    public GameObject debugChests;

    [Header("Containers")]
    public GameObject content;
    public GameObject container;
    public GameObject rankContainer;

    [HideInInspector]
    public TutorialManager tutorial;

    /// <summary>
    /// Displayed counts, kept as floats so the Lerp in Update can move them by fractions; they
    /// trail player data and are never written back to it.
    /// </summary>
    private float actualCoins;
    private float actualGems;
    private float actualKeys;
    /// <summary>
    /// Refill progress at origTime, read from player data in Awake and reset to 0 each time a key
    /// is added; the fractional hour elapsed since origTime is added on top of it.
    /// </summary>
    private float origPercentage;
    private int origTime;
    /// <summary>
    /// Coin total from the last detected change, so the collect sound plays once per change rather
    /// than on every frame of the count animation.
    /// </summary>
    private int lastCoins;

    public const int maxKeys = 10;

    /// <summary>
    /// True while the refill bar is hidden because keys are at maxKeys, so hiding and re-showing
    /// each happen once.
    /// </summary>
    private bool isProgressBarSet;
    private bool pauseCoinsUpdate;
    private bool pauseGemsUpdate;
    private bool pauseKeysUpdate;
    /// <summary>
    /// Refill progress computed in UpdateKeys; once it reaches 1, the next frame grants a key.
    /// </summary>
    private float percentage;
    /// <summary>
    /// When false, UpdateKeysText stops rewriting the label because the display has settled within
    /// 0.1 of maxKeys.
    /// </summary>
    private bool updatingKeysText = true;

    public float Percentage
    {
        get
        {
            return percentage;
        }
    }

    /// <summary>
    /// If this differs from the stored gems, UpdateGems animates from it toward the stored value on
    /// later frames.
    /// </summary>
    public void OverrideActualGems(int newGems)
    {
        actualGems = newGems;
    }

    void Update()
    {
        UpdateCoins();
        UpdateGems();
        UpdateKeys();
        UpdateBackButton();
    }

    void Awake()
    {
        // Starts the displays at the stored values so the bar opens without a count-up, and
        // anchors the refill timer at the current server time.
        origPercentage = GameSettings.Instance.playerData.GetKeyPercentage();
        origTime = Singleton<TimeManager>.Instance.ServerTime;
        actualCoins = GameSettings.Instance.playerData.coins;
        actualGems = GameSettings.Instance.playerData.gems;
        actualKeys = GameSettings.Instance.playerData.keys;
        lastCoins = GameSettings.Instance.playerData.coins;

        coinsText.text = Functions.FormatToCurrency(actualCoins);
        gemsText.text = Functions.FormatToCurrency(actualGems);
        keysText.text = actualKeys.ToString();

        options.onClick.AddListener(() =>
        {
            Singleton<PopupManager>.Instance.ShowOptionsPopup();
        });

        debug.onClick.AddListener(() =>
        {
            Singleton<PopupManager>.Instance.ShowDebugPopup();
        });

        debugChests.SetActive(GameSettings.Instance.saveData.options.debugChests);

        // Shows content, container and rank container, then clears every pause flag.
        SetVisibility(true, false);
        SetCoinsPauseState(false);
        SetGemsPauseState(false);
        SetKeysPauseState(false);
    }

    private void UpdateCoins()
    {
        // Returns while paused or once the truncated display equals the stored coins, so the text
        // is only rewritten during an animation.
        if (pauseCoinsUpdate || (int)actualCoins == GameSettings.Instance.playerData.coins)
            return;

        // lastCoins changes once per new stored total, so the sound plays once per change and only
        // while the container is visible in the hierarchy.
        if (lastCoins != GameSettings.Instance.playerData.coins)
        {
            lastCoins = GameSettings.Instance.playerData.coins;

            if (container.activeInHierarchy)
            {
                Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.coinCollect, false, 1f);
            }
        }

        // Closes deltaTime * 5 of the remaining gap each frame: at 60 fps that is about 8%, so
        // going from 100 toward 200 the next frame shows about 108.3.
        actualCoins = Mathf.Lerp(actualCoins, GameSettings.Instance.playerData.coins, Time.deltaTime * 5f);

        // Snaps to the exact total once close, since the Lerp alone only approaches it.
        if (Functions.IsInRange(actualCoins, GameSettings.Instance.playerData.coins, 1f))
        {
            actualCoins = GameSettings.Instance.playerData.coins;
        }

        coinsText.text = Functions.FormatToCurrency(actualCoins);
    }

    private void UpdateGems()
    {
        if (pauseGemsUpdate || (int)actualGems == GameSettings.Instance.playerData.gems)
            return;

        // Same easing and snapping as coins, without a sound.
        actualGems = Mathf.Lerp(actualGems, GameSettings.Instance.playerData.gems, Time.deltaTime * 5f);

        if (Functions.IsInRange(actualGems, GameSettings.Instance.playerData.gems, 1f))
        {
            actualGems = GameSettings.Instance.playerData.gems;
        }

        gemsText.text = Functions.FormatToCurrency(actualGems);
    }

    private void UpdateKeys()
    {
        if (pauseKeysUpdate)
            return;

        // At or above maxKeys the refill bar is hidden once, and the display eases to 10 and is
        // shown without the /10 suffix.
        if (GameSettings.Instance.playerData.keys >= maxKeys)
        {
            if (!isProgressBarSet)
            {
                isProgressBarSet = true;
                keysRefill.parent.gameObject.SetActive(false);
            }

            actualKeys = Mathf.Lerp(actualKeys, maxKeys, Time.deltaTime * 5f);
            UpdateKeysText(true);
            return;
        }

        // Below the cap the display eases toward the whole number of stored keys and is shown as
        // n/10.
        actualKeys = Mathf.Lerp(actualKeys, Mathf.Floor(GameSettings.Instance.playerData.keys), Time.deltaTime * 5f);
        UpdateKeysText(false);

        // Uses the previous frame's percentage: once it reaches 1, the timer restarts at the
        // current server time, progress restarts at 0, and one key is added to player data.
        if (percentage >= 1f)
        {
            origTime = Singleton<TimeManager>.Instance.ServerTime;
            origPercentage = 0f;
            GameSettings.Instance.playerData.keys++;
        }

        // Converts the server-time difference since origTime to hours by dividing by 3600, then
        // clamps it to 0..maxKeys.
        float elapsedHours = (Singleton<TimeManager>.Instance.ServerTime - origTime) / 60f / 60f;
        elapsedHours = Mathf.Clamp(elapsedHours, 0f, maxKeys);

        // With origPercentage 0.25 and 1.5 hours elapsed, progress is 0.25 + 0.5 = 0.75, so the
        // fill is 116 * 0.75 = 87 units wide.
        percentage = origPercentage + (elapsedHours - (float)System.Math.Truncate(elapsedHours));
        keysRefill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 116f * percentage);

        // Shows the refill bar again after it was hidden at the cap, once elapsed time is below
        // maxKeys hours.
        if (isProgressBarSet && elapsedHours < maxKeys)
        {
            keysRefill.parent.gameObject.SetActive(true);
            isProgressBarSet = false;
        }
    }

    private void UpdateKeysText(bool isMax = false)
    {
        // The range check runs before the write, so the call that comes within 0.1 of maxKeys
        // still writes the label once before updates stop.
        if (updatingKeysText)
        {
            if (Functions.IsInRange(actualKeys, maxKeys, 0.1f))
            {
                updatingKeysText = false;
            }

            if (isMax)
            {
                // Format "0" rounds the float display to a whole number, so 9.6 shows as 10.
                keysText.text = actualKeys.ToString("0");
            }
            else
            {
                keysText.text = actualKeys.ToString("0") + "/" + maxKeys.ToString();
            }
        }
        else if (!Functions.IsInRange(actualKeys, maxKeys, 0.1f))
        {
            // Resumes label updates once the display moves away from maxKeys again.
            updatingKeysText = true;
        }
    }

    /// <summary>
    /// Spawns the effect under the container's parent, then optionally reparents it and moves it to
    /// a layer; -1 keeps the prefab's layer. Any type other than gems or keys flies to the coins
    /// target.
    /// </summary>
    public void MakeCurrencyEffect(Currency type, Vector3 startPos, Transform parent = null, int layer = -1)
    {
        Transform effect = Instantiate<Transform>(currencyEffectPrefab, startPos, Quaternion.identity, container.transform.parent);

        if (parent)
        {
            effect.SetParent(parent);
        }

        if (layer > -1)
        {
            Functions.SetLayerRecursive(effect, layer);
        }

        Transform target = coinsTarget;

        if (type == Currency.gems)
        {
            target = gemsTarget;
        }
        else if (type == Currency.keys)
        {
            target = keysTarget;
        }

        effect.GetComponent<CurrencyEffect>().Play(type, target, null);
    }

    /// <summary>
    /// Enables the shake and scale-pulse components on the chosen icon's object, so both must be
    /// present there. oneTime limits the pulse to one pulseDuration; otherwise it runs for 0.7.
    /// </summary>
    public void ShakeCurrencyIcon(Currency type, bool oneTime = false)
    {
        Image icon = coinsImage;

        if (type == Currency.gems)
        {
            icon = gemsImage;
        }
        else if (type == Currency.keys)
        {
            icon = keysImage;
        }

        icon.GetComponent<SmoothShake>().enabled = true;

        ScalePulseUIObject pulse = icon.GetComponent<ScalePulseUIObject>();

        if (oneTime)
        {
            pulse.totalDuration = pulse.pulseDuration;
        }
        else
        {
            pulse.totalDuration = 0.7f;
        }

        pulse.enabled = true;
    }

    /// <summary>
    /// With childOnly true, only the container and rank container change and content is left as it
    /// is.
    /// </summary>
    public void SetVisibility(bool state, bool childOnly = false)
    {
        if (!childOnly)
        {
            content.SetActive(state);
        }

        container.SetActive(state);
        rankContainer.SetActive(state);
    }

    /// <summary>
    /// Toggles input only: with the raycaster off, the bar stays visible but ignores clicks.
    /// </summary>
    public void SetActive(bool state)
    {
        myRaycaster.enabled = state;
    }

    /// <summary>
    /// Freezes the coins display at its current value. A duration of 0 or less starts no timer, so
    /// the pause lasts until SetCoinsPauseState(false) or OnDisable. Earlier timers are not
    /// cancelled, so an older, shorter timer can clear a newer pause.
    /// </summary>
    public void PauseCoinsUpdate(float duration = 1f)
    {
        SetCoinsPauseState(true);

        if (duration > 0f)
        {
            StartCoroutine(IE_CoinsUnpause(duration));
        }
    }

    /// <summary>
    /// Same as PauseCoinsUpdate, for gems.
    /// </summary>
    public void PauseGemsUpdate(float duration = 1f)
    {
        SetGemsPauseState(true);

        if (duration > 0f)
        {
            StartCoroutine(IE_GemsUnpause(duration));
        }
    }

    /// <summary>
    /// Same as PauseCoinsUpdate, for keys; while paused, the refill timer and key grant also stop
    /// running.
    /// </summary>
    public void PauseKeysUpdate(float duration = 1f)
    {
        SetKeysPauseState(true);

        if (duration > 0f)
        {
            StartCoroutine(IE_KeysUnpause(duration));
        }
    }

    private IEnumerator IE_CoinsUnpause(float duration)
    {
        // SetCoinsPauseState can also end the pause early.
        yield return new WaitForSeconds(duration, true);
        SetCoinsPauseState(false);
    }

    private IEnumerator IE_GemsUnpause(float duration)
    {
        yield return new WaitForSeconds(duration, true);
        SetGemsPauseState(false);
    }

    private IEnumerator IE_KeysUnpause(float duration)
    {
        yield return new WaitForSeconds(duration, true);
        SetKeysPauseState(false);
    }

    public void SetCoinsPauseState(bool state = false)
    {
        pauseCoinsUpdate = state;
    }

    public void SetGemsPauseState(bool state = false)
    {
        pauseGemsUpdate = state;
    }

    public void SetKeysPauseState(bool state = false)
    {
        pauseKeysUpdate = state;
    }

    /// <summary>
    /// Clears all pause flags so the counters animate again when the bar is re-enabled.
    /// </summary>
    void OnDisable()
    {
        SetCoinsPauseState(false);
        SetGemsPauseState(false);
        SetKeysPauseState(false);
    }

    /// <summary>
    /// Marks the current coin total as already seen, so UpdateCoins plays no collect sound for it.
    /// </summary>
    public void SkipCoinsSoundEffect()
    {
        lastCoins = GameSettings.Instance.playerData.coins;
    }

    public void OnKeysClicked()
    {
        // The tap sound plays even in local-only games, where the keys popup is not opened.
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);

        if (GameSettings.Instance.isLocalGameOnly)
            return;

        Singleton<PopupManager>.Instance.ShowKeysPopup();
    }

    public void OnCoinsClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);

        if (GameSettings.Instance.isLocalGameOnly)
            return;

        // Clicking either currency hides the gems notification.
        gemsNotification.SetActive(false);

        // Outside the shop, the coin category is set before switching screens; inside it, the nav
        // bar handler changes the tab in place.
        if (!UIScreenController.IsCurrentScreen(UIScreenType.Shop))
        {
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.coin);
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
        }
        else
        {
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked((int)ShopItemType.coin);
        }
    }

    public void OnGemsClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);

        if (GameSettings.Instance.isLocalGameOnly)
            return;

        gemsNotification.SetActive(false);

        // Same flow as OnCoinsClicked, with the gem category.
        if (!UIScreenController.IsCurrentScreen(UIScreenType.Shop))
        {
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.gem);
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
        }
        else
        {
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked((int)ShopItemType.gem);
        }
    }

    /// <summary>
    /// Listeners run in the order added: the caller's action, the tap sound, then hiding any
    /// TextMessage. Each call adds to the existing listeners; ClearBackButtonAction removes them
    /// all and hides the button.
    /// </summary>
    public void SetBackButtonAction(UnityAction call)
    {
        back.gameObject.SetActive(true);
        back.onClick.AddListener(call);
        back.onClick.AddListener(() =>
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        });
        back.onClick.AddListener(BackButtonDefaultAction);
    }

    private void BackButtonDefaultAction()
    {
        if (Singleton<TextMessage>.Instance != null)
        {
            Singleton<TextMessage>.Instance.Hide();
        }
    }

    public void ClearBackButtonAction()
    {
        back.onClick.RemoveAllListeners();
        back.gameObject.SetActive(false);
    }

    public void SetBackButtonVisibility(bool state)
    {
        back.gameObject.SetActive(state);
    }

    private void UpdateBackButton()
    {
        // Escape is handled in priority order: a visible back button, then the world map, then
        // unit selection in local-only games.
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;

        if (back.gameObject.activeInHierarchy)
        {
            back.onClick.Invoke();
            return;
        }

        if (!Singleton<UIScreenController>.Instance)
            return;

        PopupManager popupManager = Singleton<PopupManager>.Instance;

        // On the world map with no active tutorial and no popup shown or pending, Escape shrinks
        // the band if it is scaled and otherwise opens the quit popup.
        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap)
            && (tutorial == null || !tutorial.isActive)
            && !popupManager.IsShowingPopUp && popupManager.GetActualPopup == null)
        {
            UIWorldMap worldMap = Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap;

            if (worldMap.IsBandScaled)
            {
                worldMap.OnBandClicked();
            }
            else
            {
                popupManager.ShowQuitPopup();
            }

            return;
        }

        if (Singleton<UIScreenController>.Instance.currentScreen is UnitSelectionScreen
            && !popupManager.IsShowingPopUp && popupManager.GetActualPopup == null
            && GameSettings.Instance.isLocalGameOnly)
        {
            popupManager.ShowQuitPopup();
        }
    }
}
