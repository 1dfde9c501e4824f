/*
 * Drives the unit upgrade screen: it shows the selected unit's current stats with the gain at the
 * next level, its two specials, the upgrade price and which purchase area applies, and it sends
 * the upgrade request. Show creates a preview card and fills the screen through SetUpgradeData,
 * and Hide destroys that card, so every other member expects Show to have run first. An upgrade
 * goes Upgrade, then IE_CheckRequestUpgrade, which waits for the database request, refreshes the
 * screen and logs analytics. When that upgrade unlocked a special, the refresh is left to
 * CheckComboUnlock, which plays the lock animation, refreshes, and then runs the count-up
 * animation in IE_PlayStatsUpgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeScreen : UIScreen
{
  [Header("References")]
  public RectTransform unitParent;
  /// <summary>
  /// Prefab of the unit card that Init instantiates under unitParent each time the screen is shown.
  /// </summary>
  public UnitMenuSettings cardPrefab;
  public Timer upgradeTimer;
  public GameObject coinsStrip;
  public TextMessageNotSingleton textMessage;

  [Header("GO References")]
  public GameObject buyUpgradeArea;
  public GameObject buyNotEnoughArea;
  public GameObject buyNormalUpgradeArea;
  public GameObject buyCompleteUpgradeGemsArea;
  public GameObject notEnoughExp;
  public GameObject notEnoughCards;

  [Header("Stats References")]
  public Text dmgText;
  public Text jumpText;
  public Text healthText;
  public Text speedText;
  public Text fireRateText;
  public Text flingText;
  public Text armorText;
  public TweenScale dmgScale;
  public TweenScale healthScale;
  public TweenScale speedScale;
  public TweenScale firerateScale;
  public TweenScale armorScale;

  [Header("Armor References")]
  public Image armorImage;
  public Image armorLockedImage;
  public Text armorLockedText;
  public Image armorButtonImage;

  [Header("Specials References")]
  public Image ult1SelectedImage;
  public Image ult1ButtonImage;
  public Image ult1Icon;
  public Text ult1DmgText;
  public Text ult1CooldownText;
  public GameObject ult1LockGO;
  public Image ult1LockUpperImage;
  public Text ult1LockText;
  public Image ult2SelectedImage;
  public Image ult2ButtonImage;
  public Image ult2Icon;
  public Text ult2DmgText;
  public Text ult2CooldownText;
  public GameObject ult2LockGO;
  public Image ult2LockUpperImage;
  public Text ult2LockText;

  [Header("Prices References")]
  public Text coinsPriceText;
  public Text upgradeTimeText;
  public Text[] gemsPriceTexts;
  public Text[] toLevelTexts;

  /// <summary>
  /// Card created by Init and destroyed by Cleanup; most methods read the unit's data and its
  /// animator through it.
  /// </summary>
  private UnitMenuSettings instantiatedUnitCard;
  /// <summary>
  /// Cached data of the active unit, reloaded from GameSettings by SetUpgradeData and
  /// IE_PlayStatsUpgrade, and read by the gem price and IE_UpdateGems.
  /// </summary>
  private UnitData unitData;

  /// <summary>
  /// Turned into a hex string and wrapped in rich-text color tags around every "+gain" suffix on
  /// the stat and special texts.
  /// </summary>
  public Color greenColor;

  /// <summary>
  /// Holds the running upgrade request, so a second tap starts nothing while a request is in
  /// flight; it is set back to null at the end of IE_CheckRequestUpgrade.
  /// </summary>
  private Coroutine requestUpgradeCoroutine;

  public UnitMenuSettings InstantiatedUnitCard
  {
    get { return instantiatedUnitCard; }
  }

  /// <summary>
  /// The base class shows the screen first, and then Init builds the card and fills in the data.
  /// </summary>
  public override void Show()
  {
    base.Show();

    Init();
  }

  /// <summary>
  /// Destroys the card after hiding, so the next Show builds a fresh one instead of adding a second
  /// card.
  /// </summary>
  public override void Hide()
  {
    base.Hide();

    Cleanup();
  }

  /// <summary>
  /// SetUpgradeData needs the card, so the card is created before that call. SetParent with false
  /// lets the card take its layout from unitParent instead of keeping its spawn position in world
  /// space.
  /// </summary>
  private void Init()
  {
    unitData = GameSettings.Instance.GetPlayerSelectedUnitData(GameSettings.Instance.activeUnitSelectionIndex);

    instantiatedUnitCard = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
    instantiatedUnitCard.transform.SetParent(unitParent, false);
    instantiatedUnitCard.transform.localScale = Vector3.one;

    CurrencyBar.Instance.SetBackButtonAction(ButtonBack);

    SetUpgradeData(false);
  }

  /// <summary>
  /// Fills every text, lock and purchase area from the active unit's current level and the level
  /// after it. With waitForAnim true the five stat texts are left untouched, so IE_PlayStatsUpgrade
  /// can count them up and write them itself.
  /// </summary>
  public void SetUpgradeData(bool waitForAnim = false)
  {
    unitData = GameSettings.Instance.GetPlayerSelectedUnitData(GameSettings.Instance.activeUnitSelectionIndex);

    instantiatedUnitCard.Init(unitData, false, false);

    // A pending upgrade has newLevel and upgradeCompleteTime both above zero; the play button is
    // then hidden, and its listeners are only rebuilt outside that state.
    if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
    {
      instantiatedUnitCard.playButton.gameObject.SetActive(false);
    }
    else
    {
      // && binds tighter than ||, so the button is hidden when an area is selected that is not the
      // unit's own area, or in any local multiplayer game.
      if (GameSettings.Instance.selectedArea > 0 && unitData.area != GameSettings.Instance.selectedArea || GameSettings.Instance.isLocalMultiplayerGame)
      {
        instantiatedUnitCard.playButton.gameObject.SetActive(false);
      }
      else
      {
        instantiatedUnitCard.playButton.gameObject.SetActive(true);
      }

      // Removing the listeners first keeps repeated refreshes from stacking handlers. The lambdas
      // read the unitData field when the button is clicked, not when they are added.
      instantiatedUnitCard.playButton.onClick.RemoveAllListeners();
      var selectionScreen = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
      instantiatedUnitCard.playButton.onClick.AddListener(() => { selectionScreen.SelectUnit(unitData.uniqueID); });
      instantiatedUnitCard.playButton.onClick.AddListener(() => selectionScreen.GoToGame());
      instantiatedUnitCard.playButton.onClick.AddListener(() => AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonPlay));
    }

    // Level counts from 1 and levelData from 0, so a unit at Level 3 reads levelData[2].
    int unitDataLevel = unitData.Level;
    unitDataLevel--;

    UnitLevelData level = unitData.levelData[unitDataLevel];
    UnitLevelData nextLevel;
    // At the last table entry nextLevel is the same level, so every difference below is zero and
    // no green "+" suffix is shown.
    if (unitDataLevel + 1 >= unitData.levelData.Count)
    {
      nextLevel = level;
    }
    else
    {
      nextLevel = unitData.levelData[unitDataLevel + 1];
    }

    string statFormat = "0.#";

    string hex = Functions.ColorToHexString(greenColor);
    // Stats are shown times ten with format "0.#": damage 2.5 rising to 3.0 at the next level
    // reads "25" followed by a green "+5".
    if (waitForAnim == false)
    {
      dmgText.text = (level.damage * 10f).ToString(statFormat) + (nextLevel.damage - level.damage > 0 ? "<color="+hex+">" + "+" + ((nextLevel.damage - level.damage) * 10f).ToString(statFormat) + "</color>" : string.Empty);
      healthText.text = (level.health * 10f).ToString(statFormat) + (nextLevel.health - level.health > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.health - level.health) * 10f).ToString(statFormat) + "</color>" : string.Empty);
      speedText.text = (level.speed * 10f).ToString(statFormat) + (nextLevel.speed - level.speed > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.speed - level.speed) * 10f).ToString(statFormat) + "</color>" : string.Empty);
      fireRateText.text = (level.firerate * 10f).ToString(statFormat) + (nextLevel.firerate - level.firerate > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.firerate - level.firerate) * 10f).ToString(statFormat) + "</color>" : string.Empty);
      armorText.text = (level.armor * 10f).ToString(statFormat) + (nextLevel.armor - level.armor > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.armor - level.armor) * 10f).ToString(statFormat) + "</color>" : string.Empty);
    }
    // Armor counts as available when the next level has any, so the armor picture shows one level
    // before the armor itself arrives.
    armorImage.enabled = nextLevel.armor > 0;
    armorLockedImage.enabled = armorLockedText.enabled = nextLevel.armor > 0 ? false : true;
    armorButtonImage.color = nextLevel.armor > 0 ? Color.white : new Color(58f / 255f, 58f / 255f, 58f / 255f);
    // Finds the first later level that has armor and writes it 1-based. From index 1, with armor
    // first at index 4, the text becomes "lvl 5". When no later level has armor, i stays 0 and the
    // text keeps its old value; the search starts at index 1 or higher, so a found index is never
    // 0.
    if (level.armor <= 0)
    {
      int i = 0;
      for (int index = unitDataLevel + 1; index < unitData.levelData.Count; index++)
      {
        if (unitData.levelData[index].armor > 0)
        {
          i = index;
          break;
        }
      }
      if (i > 0)
      {
        armorLockedText.text = "lvl " + (i + 1);
      }
    }
    // Special damage uses format "0", so it shows whole numbers only, and the localized damage
    // label is added whether or not a gain is shown.
    ult1DmgText.text = (level.combo1Dmg * 10f).ToString("0") + (nextLevel.combo1Dmg - level.combo1Dmg > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.combo1Dmg - level.combo1Dmg) * 10f).ToString("0") + "</color>" + " " + I2.Loc.ScriptLocalization.Get("statsDmg") : " " + I2.Loc.ScriptLocalization.Get("statsDmg"));
    ult2DmgText.text = (level.combo2Dmg * 10f).ToString("0") + (nextLevel.combo2Dmg - level.combo2Dmg > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.combo2Dmg - level.combo2Dmg) * 10f).ToString("0") + "</color>" + " " + I2.Loc.ScriptLocalization.Get("statsDmg") : " " + I2.Loc.ScriptLocalization.Get("statsDmg"));
    ult1CooldownText.text = level.combo1Cooldown.ToString(statFormat) + (nextLevel.combo1Cooldown - level.combo1Cooldown > 0 ? "<color=" + hex + ">" + "+" + (nextLevel.combo1Cooldown - level.combo1Cooldown).ToString(statFormat) + "</color>" + " " + I2.Loc.ScriptLocalization.Get("statsSecondsCooldown") : " " + I2.Loc.ScriptLocalization.Get("statsSecondsCooldown"));
    ult2CooldownText.text = level.combo2Cooldown.ToString(statFormat) + (nextLevel.combo2Cooldown - level.combo2Cooldown > 0 ? "<color=" + hex + ">" + "+" + (nextLevel.combo2Cooldown - level.combo2Cooldown).ToString(statFormat) + "</color>" + " " + I2.Loc.ScriptLocalization.Get("statsSecondsCooldown") : " " + I2.Loc.ScriptLocalization.Get("statsSecondsCooldown"));
    // A special with zero damage at the current level counts as locked: its button is grayed, its
    // icon hidden and its lock shown.
    if (level.combo1Dmg <= 0)
    {
      ult1ButtonImage.color = new Color(58f / 255f, 58f / 255f, 58f / 255f);
      ult1Icon.enabled = false;
      ult1LockGO.SetActive(true);

      int i = 0;
      for (int index = unitDataLevel + 1; index < unitData.levelData.Count; index++)
      {
        if (unitData.levelData[index].combo1Dmg > 0)
        {
          i = index;
          break;
        }
      }
      // When a later level unlocks this special, the lock shows that level, and the damage and
      // cooldown texts are replaced with that level's raw values, without the "0" or "0.#"
      // formatting used above.
      if (i > 0)
      {
        ult1LockText.text = I2.Loc.ScriptLocalization.Get("levelShortTitle") + " " + (i + 1);
        ult1DmgText.text = (unitData.levelData[i].combo1Dmg * 10f) + " " + I2.Loc.ScriptLocalization.Get("statsDmg");
        // The cooldown and its label are joined with a space, like the damage line above.
        ult1CooldownText.text = unitData.levelData[i].combo1Cooldown + " " + I2.Loc.ScriptLocalization.Get("statsSecondsCooldown");
      }
    }
    else
    {
      ult1ButtonImage.color = Color.white;
      ult1Icon.enabled = true;
      ult1LockGO.SetActive(false);
    }
    // Same lock handling for the second special, using combo2Dmg.
    if (level.combo2Dmg <= 0)
    {
      ult2ButtonImage.color = new Color(58f / 255f, 58f / 255f, 58f / 255f);
      ult2Icon.enabled = false;
      ult2LockGO.SetActive(true);

      int i = 0;
      for (int index = unitDataLevel + 1; index < unitData.levelData.Count; index++)
      {
        if (unitData.levelData[index].combo2Dmg > 0)
        {
          i = index;
          break;
        }
      }
      if (i > 0)
      {
        ult2LockText.text = I2.Loc.ScriptLocalization.Get("levelShortTitle") + " " + (i + 1);
        ult2DmgText.text = (unitData.levelData[i].combo2Dmg * 10f) + " " + I2.Loc.ScriptLocalization.Get("statsDmg");
        ult2CooldownText.text = unitData.levelData[i].combo2Cooldown + " " + I2.Loc.ScriptLocalization.Get("statsSecondsCooldown");
      }
    }
    else
    {
      ult2ButtonImage.color = Color.white;
      ult2Icon.enabled = true;
      ult2LockGO.SetActive(false);
    }

    // Coin price and duration always come from the next level. The gem price may be replaced by
    // the time-scaled price while an upgrade is pending.
    coinsPriceText.text = nextLevel.coinsPrice.ToString();
    UpdateGemsPriceText(nextLevel.gemPrice.ToString());
    upgradeTimeText.text = Functions.FormatToTime(nextLevel.upgradeTime, true, true, false);

    // SHOW NORMAL UPGRADE AREA BY DEFAULT
    buyUpgradeArea.SetActive(true);
    // Starts from the normal purchase area; the checks below can swap in the not-enough area or
    // hide both.
    buyNotEnoughArea.SetActive(false);

    // Missing cards are checked before missing experience, so a unit short of both shows only the
    // cards counter, as owned/required, for example "7/10".
    if (unitData.Level < unitData.MaxLevel)
    {
      // The counter texts are found by child name, so the notEnough objects must keep children
      // named CardsCountText and ExpCountText.
      if (unitData.cards < nextLevel.requiredCards)
      {
        buyUpgradeArea.SetActive(false);
        buyNotEnoughArea.SetActive(true);
        notEnoughExp.SetActive(false);
        notEnoughCards.SetActive(true);
        Text notEnoughCardsText = notEnoughCards.transform.Find("CardsCountText").GetComponent<Text>();
        notEnoughCardsText.text = unitData.cards + "/" + nextLevel.requiredCards;
      }
      else if(unitData.exp < nextLevel.requiredExp)
      {
        buyUpgradeArea.SetActive(false);
        buyNotEnoughArea.SetActive(true);
        notEnoughExp.SetActive(true);
        notEnoughCards.SetActive(false);
        Text notEnoughExpText = notEnoughExp.transform.Find("ExpCountText").GetComponent<Text>();
        notEnoughExpText.text = unitData.exp + "/" + nextLevel.requiredExp;
      }
      else
      {
        buyNormalUpgradeArea.SetActive(true);
        buyCompleteUpgradeGemsArea.SetActive(false);
      }

      // A pending upgrade replaces whichever area was chosen above with the gem area that finishes
      // the upgrade.
      if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
      {
        buyNormalUpgradeArea.SetActive(false);
        buyCompleteUpgradeGemsArea.SetActive(true);
        buyNotEnoughArea.SetActive(false);
      }
    }
    else
    {
      buyUpgradeArea.SetActive(false);
      buyNotEnoughArea.SetActive(false);
    }

    // The selection highlight is only drawn on a special that is unlocked at the current level;
    // otherwise neither special shows as selected.
    if (unitData.SelectedCombo == 0 && level.combo1Dmg > 0)
    {
      ult1SelectedImage.enabled = true;
      ult2SelectedImage.enabled = false;
    }
    else if (unitData.SelectedCombo == 1 && level.combo2Dmg > 0)
    {
      ult1SelectedImage.enabled = false;
      ult2SelectedImage.enabled = true;
    }
    else
    {
      ult1SelectedImage.enabled = false;
      ult2SelectedImage.enabled = false;
    }

    // TO LEVEL
    for (int i = 0; i < toLevelTexts.Length; i++)
    {
      // The target level is Level + 1, limited to 1..10: Level 3 shows 4, and Level 10 still shows
      // 10.
      int lvl = Mathf.Clamp(unitData.Level + 1, 1, 10);
      toLevelTexts[i].text = string.Format(I2.Loc.ScriptLocalization.Get("upgradeToLevel"), lvl.ToString());
    }
  }

  /// <summary>
  /// Writes the same gem price into every gem price label. While an upgrade is pending, the given
  /// text is replaced by a price scaled to the time left.
  /// </summary>
  private void UpdateGemsPriceText(string text)
  {
    if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
    {
      // Fraction of the upgrade time still left. With 300 left out of 1200, percent is 0.25, so a
      // gem price of 40 becomes 10.
      float percent = (float)(unitData.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime) / (unitData.GetNextLevelData().upgradeTime);
      int price = (int)(unitData.GetNextLevelData().gemPrice * percent);
      // Casting to int rounds down, so near the end the price would reach 0; it is kept at 1
      // instead.
      if (price < 1)
        price = 1;
      text = price.ToString();
    }

    for (int i = 0; i < gemsPriceTexts.Length; i++)
    {
      gemsPriceTexts[i].text = text;
    }
  }

  /// <summary>
  /// The null check lets Hide run even when Show never created a card.
  /// </summary>
  private void Cleanup()
  {
    if (instantiatedUnitCard != null)
    {
      Destroy(instantiatedUnitCard.gameObject);
    }
  }

  /// <summary>
  /// On iPhone and tvOS the notifications popup is shown only once: the flag is saved before the
  /// popup appears, and the upgrade goes ahead either way.
  /// </summary>
  public void UpgradeWithCoins()
  {
    if (!GameSettings.Instance.saveData.notificationsShowedAfterUpgrade)
    {
      if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS)
      {
        GameSettings.Instance.saveData.notificationsShowedAfterUpgrade = true;
        GameSettings.Instance.SaveAll();

        PopupManager.Instance.ShowNotificationsPopup();
      }
    }

    Upgrade(false);
  }

  /// <summary>
  /// Unlike the coin path, the gem path plays the card's celebration animation straight away.
  /// </summary>
  public void UpgradeWithGems()
  {
    instantiatedUnitCard.MyIdleManager.PlayCelebrationAnimation();
    Upgrade(true);
  }

  /// <summary>
  /// Ignored while an earlier request is still running; see requestUpgradeCoroutine.
  /// </summary>
  public void Upgrade(bool upgradeWithGems)
  {
    if (requestUpgradeCoroutine == null)
      requestUpgradeCoroutine = StartCoroutine(IE_CheckRequestUpgrade(upgradeWithGems));
  }

  /// <summary>
  /// Stops the running request and frees the guard, so Upgrade can start a new one.
  /// </summary>
  public void ResetUpgradeCoroutine()
  {
    StopCoroutine(requestUpgradeCoroutine);
    requestUpgradeCoroutine = null;
  }

  public void CelebrateUnitAnimation()
  {
    if (instantiatedUnitCard)
    {
      instantiatedUnitCard.MyIdleManager.PlayCelebrationAnimation();
    }
  }

  /// <summary>
  /// comboIndex 0 picks the first clip and any other value picks the second. The chosen clip is
  /// always played through the "Combo1" slot of an override controller, triggered by "Combo".
  /// </summary>
  public void ComboUnitAnimation(int comboIndex)
  {
    if (instantiatedUnitCard)
    {
      AnimationClip clip = comboIndex == 0 ? instantiatedUnitCard.comboClips[0] : instantiatedUnitCard.comboClips[1];

      Animator anim = instantiatedUnitCard.MyIdleManager.MyAnimator;
      AnimatorOverrideController overrideController = anim.runtimeAnimatorController as AnimatorOverrideController;
      // The first time, the animator's own controller is wrapped in an override controller, so
      // that a slot exists to put clips into.
      if (overrideController == null)
      {
        OverrideAnimationController();
        overrideController = anim.runtimeAnimatorController as AnimatorOverrideController;
      }
      // When the slot already holds this clip, only the trigger is needed.
      if (overrideController["Combo1"] == clip)
      {
        anim.SetTrigger("Combo");
      }
      else
      {
        // Otherwise a new override is built around the same base controller. The old override is
        // detached from that base and destroyed, so only one override per card remains.
        AnimatorOverrideController newAnimOverrideController = new AnimatorOverrideController();
        RuntimeAnimatorController overridenTempBackup = overrideController.runtimeAnimatorController;
        overrideController.runtimeAnimatorController = null;
        Destroy(overrideController);
        
        newAnimOverrideController.runtimeAnimatorController = overridenTempBackup;
        newAnimOverrideController["Combo1"] = clip;
        anim.runtimeAnimatorController = newAnimOverrideController;
        anim.SetTrigger("Combo");
      }
    }
  }

  /// <summary>
  /// Wraps the card animator's current controller in a new AnimatorOverrideController and puts the
  /// wrapper in its place.
  /// </summary>
  private void OverrideAnimationController()
  {
    if (instantiatedUnitCard)
    {
      Animator anim = instantiatedUnitCard.MyIdleManager.MyAnimator;
      RuntimeAnimatorController tempBackup = anim.runtimeAnimatorController;
      AnimatorOverrideController overrideController = new AnimatorOverrideController();
      overrideController.runtimeAnimatorController = tempBackup;
      anim.runtimeAnimatorController = overrideController;
    }
  }

  /// <summary>
  /// Logs the spend, waits for the server upgrade, refreshes the screen, and then logs the stat
  /// changes before freeing the request guard.
  /// </summary>
  IEnumerator IE_CheckRequestUpgrade(bool upgradeWithGems)
  {
    // levelIndex is taken before the request, so the analytics values below describe the level being
    // upgraded from; the price is the next level's, as shown and charged.
    int levelIndex = unitData.Level - 1;
    if (levelIndex >= unitData.levelData.Count)
      levelIndex = unitData.levelData.Count;
    // The price charged is the next level's, in gems or coins depending on how the upgrade was
    // bought.
    int upgradePrice = upgradeWithGems ? instantiatedUnitCard.unitData.GetLevelData(levelIndex + 1).gemPrice : instantiatedUnitCard.unitData.GetLevelData(levelIndex + 1).coinsPrice;
    Analytics.Instance.logUpgradeEvent(instantiatedUnitCard.unitData.unitName + ": " + levelIndex, upgradeWithGems ? Currency.gems : Currency.coins, upgradePrice);
    Analytics.Instance.logPurchaseEvent("upgrade_" + instantiatedUnitCard.unitData.unitName, upgradeWithGems ? Currency.gems : Currency.coins, upgradePrice, "upgrade");

    // Waits until the database request has finished before any of the data below is read again.
    yield return StartCoroutine(DatabaseHandler.Instance.IE_RequestUpgradeUnit(instantiatedUnitCard.unitData.uniqueID, upgradeWithGems));

    Debug.Log("Refreshing data");
    // When the upgrade unlocked a special, the refresh is skipped here. IE_PlayComboUnlockAnim
    // does it after the lock animation, by calling SetUpgradeData and PlayStatsUpgrade at its end.
    if (!GameSettings.Instance.GetPlayerSelectedUnitData(0).WasComboUnlockedByLastUpgrade())
    {
      instantiatedUnitCard.RefreshData();
      SetUpgradeData(upgradeWithGems);
    }
    // Keeps the gem price ticking once per second while the unit still has an upgrade pending.
    StartCoroutine(IE_UpdateGems());


    // Analytics
    Debug.Log("levelIndex:" + levelIndex);
    // Compares the old level with the new one: a special that had zero damage before and has some
    // now counts as newly unlocked.
    UnitLevelData current = instantiatedUnitCard.unitData.GetLevelData(levelIndex);
    UnitLevelData next = instantiatedUnitCard.unitData.GetLevelData(levelIndex +1);
    bool wasNewComboUnlocked = false;
    if ((current.combo1Dmg == 0f && next.combo1Dmg > 0f) ||
        (current.combo2Dmg == 0f && next.combo2Dmg > 0f))
    {
      wasNewComboUnlocked = true;
    }

    // Old and new damage and health are reported times ten, matching the values shown on screen.
    // Coins and gems each report 0 when the other currency was used.
    Dictionary<string, object> dict = new Dictionary<string, object>()
    {
      { "name", instantiatedUnitCard.unitData.unitName },
      { "char_level_new", levelIndex + 1 },
      { "char_damage_old", instantiatedUnitCard.unitData.levelData[levelIndex].damage * 10f },
      { "char_damage_new", instantiatedUnitCard.unitData.levelData[levelIndex + 1].damage * 10f },
      { "char_health_old", instantiatedUnitCard.unitData.levelData[levelIndex].health * 10f },
      { "char_health_new", instantiatedUnitCard.unitData.levelData[levelIndex + 1].health * 10f },
      { "new_combo_unlock", wasNewComboUnlocked },
      { "cost_card", instantiatedUnitCard.unitData.levelData[instantiatedUnitCard.unitData.Level].requiredCards },
      { "cost_xp", instantiatedUnitCard.unitData.levelData[instantiatedUnitCard.unitData.Level].requiredExp },
      { "cost_money", upgradeWithGems ? 0 : upgradePrice },
      { "cost_diamonds", upgradeWithGems ? upgradePrice : 0 },
      { "upgrade_type", upgradeWithGems ? "gems" : "coins" }
    };
    Analytics.Instance.UpgradeCharacter(dict);

    // Clearing the field here lets the next Upgrade call start a new request.
    requestUpgradeCoroutine = null;
  }

  public void ButtonBack()
  {
    Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
  }

  /// <summary>
  /// Plays the special's animation before checking it, so a locked special still plays its
  /// animation on preview and then shows the unlock hint with the no-money sound.
  /// </summary>
  public void ButtonSelectUltimate(int ultIndex, bool updateGraphics)
  {
    int unitIndex = GameSettings.Instance.GetPlayerSelectedUnitIndex(GameSettings.Instance.activeUnitSelectionIndex);
    if (unitIndex > -1)
    {
      ComboUnitAnimation(ultIndex);

      if (ultIndex == 0)
      {
        if (GameSettings.Instance.unitsData[unitIndex].GetCurrentLevelData().combo1Dmg == 0)
        {
          Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintUnlockCombo"));
          Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
          return;
        }
      }
      else
      {
        if (GameSettings.Instance.unitsData[unitIndex].GetCurrentLevelData().combo2Dmg == 0)
        {
          Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintUnlockCombo"));
          Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
          return;
        }
      }

      // The selection is only stored once the special is found unlocked at the current level;
      // updateGraphics false skips the redraw.
      GameSettings.Instance.unitsData[unitIndex].SelectedCombo = ultIndex;
      if (updateGraphics)
      {
        SetUpgradeData();
      }
    }
  }
  /// <summary>
  /// Single-argument form for button events; it always redraws.
  /// </summary>
  public void ButtonSelectUltimate(int ultIndex)
  {
    ButtonSelectUltimate(ultIndex, true);
  }

  public void ButtonShop()
  {
    Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
  }

  /// <summary>
  /// Runs while the unit has an upgrade pending and updates the gem price once per second; it stops
  /// as soon as newLevel or upgradeCompleteTime reaches zero.
  /// </summary>
  private IEnumerator IE_UpdateGems()
  {
    WaitForSeconds wfs = new WaitForSeconds(1f);
    while (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
    {
      UpdateGemsPriceText(string.Empty);
      yield return wfs;
    }
  }

  public void OnHelpUpgradesClicked()
  {
    PopupManager.Instance.ShowHelpPopup(PopupType.HelpUpgrade);
  }

  // SOUNDS
  public void PlayBuyClickSound()
  {
    Singleton<AudioManager>.Instance.PlayEffect(AudioMenu.Instance.buy);
  }

  // First combo tutorial
  public bool CheckComboUnlock()
  {
    // Returns whether the last upgrade unlocked a special, so the caller can tell that the screen
    // refresh is now handled by the unlock animation.
    bool comboWasUnlocked = false;

    // Always reads unit 0, the same entry that IE_CheckRequestUpgrade checks before skipping its
    // refresh.
    UnitData unitData = GameSettings.Instance.GetPlayerSelectedUnitData(0);
    int newComboIndex = -1;
    if (unitData.WasComboUnlockedByLastUpgrade(out newComboIndex))
    {
      comboWasUnlocked = true;
      // The first special ever unlocked is saved as a flag, and the combo tutorial opens for it if
      // it has not been shown and a TutorialManager exists in the scene.
      if (!GameSettings.Instance.saveData.firstComboUnlocked)
      {
        GameSettings.Instance.saveData.firstComboUnlocked = true;
        GameSettings.Instance.shouldUpdateSavedStates = true;
        GameSettings.Instance.SaveAll();

        if (!GameSettings.Instance.saveData.comboTutorialShowed)
        {
          var tutMng = FindObjectOfType<TutorialManager>();
          if (tutMng)
          {
            tutMng.ActivateComboTutorial(newComboIndex);
          }
        }
      }

      // The animation runs on every unlock, not only the first, and it refreshes the screen when
      // it ends.
      PlayComboUnlockAnim(newComboIndex);
    }

    return comboWasUnlocked;
  }

  /// <summary>
  /// Starts the count-up of the stats from the previous level to the level just reached.
  /// </summary>
  public void PlayStatsUpgrade()
  {
    StartCoroutine(IE_PlayStatsUpgrade());
  }

  IEnumerator IE_PlayStatsUpgrade()
  {
    unitData = GameSettings.Instance.GetPlayerSelectedUnitData(GameSettings.Instance.activeUnitSelectionIndex);

    // Clamped into the table. Level 3 gives index 2, and the values count up from levelData[1] to
    // levelData[2].
    int levelIndex = unitData.Level;

    levelIndex--; 
    levelIndex = Mathf.Clamp(levelIndex, 0, unitData.levelData.Count - 1);

    UnitLevelData level = unitData.levelData[levelIndex];
    UnitLevelData nextLevel;
    if (levelIndex + 1 >= unitData.levelData.Count)
    {
      nextLevel = level;
    }
    else
    {
      nextLevel = unitData.levelData[levelIndex + 1];
    }
    string statFormat = "0.#";

    string hex = Functions.ColorToHexString(greenColor);

    // Waits briefly before counting starts.
    yield return new WaitForSeconds(0.65f);

    float currentDmg = unitData.levelData[levelIndex - 1].damage;
    float currentHealth = unitData.levelData[levelIndex - 1].health;
    float currentSpeed = unitData.levelData[levelIndex - 1].speed;
    float currentFireRate = unitData.levelData[levelIndex - 1].firerate;
    float currentArmor = unitData.levelData[levelIndex - 1].armor;

    float currentNextDmg = Mathf.Abs(level.damage - unitData.levelData[levelIndex - 1].damage);
    float currentNextHealth = level.health - unitData.levelData[levelIndex - 1].health;
    float currentNextSpeed = level.speed - unitData.levelData[levelIndex - 1].speed;
    float currentNextFireRate = level.firerate - unitData.levelData[levelIndex - 1].firerate;
    float currentNextArmor = level.armor - unitData.levelData[levelIndex - 1].armor;

    // Targets for the faster speed and fire rate counters; a counter stops early once its text
    // matches its target exactly.
    string targetSpeed = (level.speed * 10f).ToString(statFormat) + "<color=" + hex + ">" + "+" + (currentNextSpeed * 10f).ToString(statFormat) + "</color>";
    string targetRate = (level.firerate * 10f).ToString(statFormat) + "<color=" + hex + ">" + "+" + (currentNextFireRate * 10f).ToString(statFormat) + "</color>";

    float t = 0f;
    string value = string.Empty;
    // Each stat that changed is animated one after another, with a scale tween and a coin sound.
    // Damage, health and armor take about one second each, shown as whole numbers with "F0".
    if (currentDmg != level.damage)
    {
      dmgScale.PlayForward();

      Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);
      while (t < 1)
      {
        t += Time.deltaTime;
        t = Mathf.Clamp(t, 0, 1);
        dmgText.text = (Mathf.Lerp(currentDmg, level.damage, t) * 10f).ToString("F0") + "<color=" + hex + ">" + "+" + (currentNextDmg * 10f).ToString("F0") + "</color>";
        yield return null;
      }
      yield return new WaitForSeconds(0.25f);
    }
    
    if (currentHealth != level.health)
    {
      healthScale.PlayForward();

      Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);
      t = 0f;
      while (t < 1)
      {
        t += Time.deltaTime;
        t = Mathf.Clamp(t, 0, 1);
        healthText.text = (Mathf.Lerp(currentHealth, level.health, t) * 10f).ToString("F0") + "<color=" + hex + ">" + "+" + (currentNextHealth * 10f).ToString("F0") + "</color>";
        yield return null;
      }
      yield return new WaitForSeconds(0.25f);
    }

    if (currentSpeed != level.speed)
    {
      speedScale.PlayForward();

      Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);
      t = 0f;
      // Speed and fire rate advance four times faster, about a quarter second, and use "0.#". A
      // match with the target ends the loop and stops the separate sound.
      while (t < 1)
      {
        t += Time.deltaTime * 4f;
        t = Mathf.Clamp(t, 0, 1);
        value = (Mathf.Lerp(currentSpeed, level.speed, t) * 10f).ToString(statFormat) + "<color=" + hex + ">" + "+" + (currentNextSpeed * 10f).ToString(statFormat) + "</color>";
        speedText.text = value;
        if (value.CompareTo(targetSpeed) == 0)
        {
          Singleton<AudioManager>.Instance.StopEffectSeparate();
          break;
        }
        yield return null;
      }
      yield return new WaitForSeconds(0.25f);
    }

    if (currentFireRate != level.firerate)
    {
      firerateScale.PlayForward();

      Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);
      t = 0f;
      while (t < 1)
      {
        t += Time.deltaTime * 4f;
        t = Mathf.Clamp(t, 0, 1);
        value = (Mathf.Lerp(currentFireRate, level.firerate, t) * 10f).ToString(statFormat) + "<color=" + hex + ">" + "+" + (currentNextFireRate * 10f).ToString(statFormat) + "</color>";
        fireRateText.text = value;
        if (value.CompareTo(targetRate) == 0)
        {
          Singleton<AudioManager>.Instance.StopEffectSeparate();
          break;
        }
        yield return null;
      }
      yield return new WaitForSeconds(0.25f);
    }

    if (currentArmor != level.armor)
    {
      armorScale.PlayForward();

      Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);
      t = 0f;
      while (t < 1)
      {
        t += Time.deltaTime;
        t = Mathf.Clamp(t, 0, 1);
        armorText.text = (Mathf.Lerp(currentArmor, level.armor, t) * 10f).ToString("F0") + "<color=" + hex + ">" + "+" + (currentNextArmor * 10f).ToString("F0") + "</color>";
        yield return null;
      }
    }

    // Puts every scale tween back to its start, ready for the next upgrade.
    dmgScale.ResetToStart();
    healthScale.ResetToStart();
    speedScale.ResetToStart();
    firerateScale.ResetToStart();
    armorScale.ResetToStart();

    // After a pause, the texts switch from the gain just earned to the gain at the next level, in
    // the same format SetUpgradeData uses.
    yield return new WaitForSeconds(1f);

    dmgText.text = (level.damage * 10f).ToString(statFormat) + (nextLevel.damage - level.damage > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.damage - level.damage) * 10f).ToString(statFormat) + "</color>" : string.Empty);
    healthText.text = (level.health * 10f).ToString(statFormat) + (nextLevel.health - level.health > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.health - level.health) * 10f).ToString(statFormat) + "</color>" : string.Empty);
    speedText.text = (level.speed * 10f).ToString(statFormat) + (nextLevel.speed - level.speed > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.speed - level.speed) * 10f).ToString(statFormat) + "</color>" : string.Empty);
    fireRateText.text = (level.firerate * 10f).ToString(statFormat) + (nextLevel.firerate - level.firerate > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.firerate - level.firerate) * 10f).ToString(statFormat) + "</color>" : string.Empty);
    armorText.text = (level.armor * 10f).ToString(statFormat) + (nextLevel.armor - level.armor > 0 ? "<color=" + hex + ">" + "+" + ((nextLevel.armor - level.armor) * 10f).ToString(statFormat) + "</color>" : string.Empty);
  }

  private void PlayComboUnlockAnim(int comboIndex)
  {
    StartCoroutine(IE_PlayComboUnlockAnim(comboIndex));
  }

  /// <summary>
  /// Plays the unlock of special 0 or 1 in four steps: the lock grows to twice its size, its upper
  /// part slides by a fixed offset, the lock shrinks back and is hidden to reveal the icon, and the
  /// button fades from gray to white. Then the card and screen are refreshed and the stat count-up
  /// starts.
  /// </summary>
  private IEnumerator IE_PlayComboUnlockAnim(int comboIndex)
  {
    Image comboButtonImage = comboIndex == 0 ? ult1ButtonImage : ult2ButtonImage;
    RectTransform lockRectTransform = comboIndex == 0 ? ult1LockUpperImage.rectTransform : ult2LockUpperImage.rectTransform;
    GameObject lockGo = comboIndex == 0 ? ult1LockGO : ult2LockGO;
    Image ultIcon = comboIndex == 0 ? ult1Icon : ult2Icon;

    // Offset in anchored UI units, added to the upper part's position at the start.
    Vector2 lockRelativeOffset = new Vector2(1.74f, 6.6f);
    Vector2 startLockPos = lockRectTransform.anchoredPosition;
    Vector2 destLockPos = startLockPos + lockRelativeOffset;

    Vector3 fromScale = Vector3.one;
    Vector3 toScale = Vector3.one * 2f;

    Color fromColor = new Color(58f / 255f, 58f / 255f, 58f / 255f);
    Color toColor = Color.white;

    // Forces the locked look first, so the animation always starts from gray with the lock shown.
    comboButtonImage.color = fromColor;
    lockGo.SetActive(true);
    ultIcon.enabled = false;

    // Each step lerps over its duration and then sets the end value exactly, because the last
    // frame's t stays below the duration.
    float duration = 0.35f;
    float t = 0;
    while(t < duration)
    {
      lockGo.transform.localScale = Vector3.Lerp(fromScale, toScale, t / duration);
      t += Time.deltaTime;
      yield return null;
    }
    lockGo.transform.localScale = toScale;

    duration = 0.5f;
    t = 0f;
    while (t < duration)
    {
      lockRectTransform.anchoredPosition = Vector2.Lerp(startLockPos, destLockPos, t / duration);
      t += Time.deltaTime;
      yield return null;
    }
    lockRectTransform.anchoredPosition = destLockPos;

    duration = 0.35f;
    t = 0;
    while (t < duration)
    {
      lockGo.transform.localScale = Vector3.Lerp(toScale, fromScale, t / duration);
      t += Time.deltaTime;
      yield return null;
    }
    lockGo.transform.localScale = fromScale;
    // The lock is scaled back to 1 before it is hidden, so it has its normal size when shown
    // again.
    lockGo.SetActive(false);
    ultIcon.enabled = true;

    duration = 0.5f;
    t = 0f;
    while (t < duration)
    {
      comboButtonImage.color = Color.Lerp(fromColor, toColor, t / duration);
      t += Time.deltaTime;
      yield return null;
    }
    comboButtonImage.color = toColor;

    // Passes true so the stat texts are left for PlayStatsUpgrade to animate.
    instantiatedUnitCard.RefreshData();
    SetUpgradeData(true);

    PlayStatsUpgrade();
  }

  /// <summary>
  /// Only does something when the unit has no armor at its current level: it shows the unlock hint
  /// with the no-money sound.
  /// </summary>
  public void OnArmorClicked()
  {
    int unitIndex = GameSettings.Instance.GetPlayerSelectedUnitIndex(GameSettings.Instance.activeUnitSelectionIndex);
    if (unitIndex > -1)
    {
      if (GameSettings.Instance.unitsData[unitIndex].GetCurrentLevelData().armor == 0)
      {
        Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintUnlockArmor"));
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
        return;
      }
    }
  }
}
