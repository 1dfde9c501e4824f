/*
 * Drives one unit card in the selection and upgrade menus. Init fills the name, rarity, colors and
 * counters, then wires the buttons differently for online play, local-only play and try-me cards,
 * including pending upgrade timers and area restrictions. On the first Init it instantiates the
 * unit prefab and keeps each skin as a separate preview model under modelParent. SetSkin shows one
 * of these models and persists the choice. ChangeSkinButton cycles through them, previewing locked
 * skins without saving. SetVariableData refreshes the counters, and the level-up coroutine chains
 * tweens before calling it again. Deinitialize destroys the models so the next Init rebuilds them.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class UnitMenuSettings : MonoBehaviour {

	[Header("UI References")]
	public Button
		unitButton;
	public Button
		upgradeButton, skinButton;
	public Button
		playButton, tryButton;
	public Image
		cardBackground;
	public Image
		cardsOkayImage,
		expOkayImage,
		lockImage,
		redCornerImage;
	public Text
		skinText;
	public GameObject
		timerGO;
	public Timer
		timer;
	public TextMessageNotSingleton
		messageText;
	public TweenScale
		redCornerScale,
		levelTextScale;
	public TweenAlpha
		levelTextAlpha;
	public TweenScale
		playButtonScaleX,
		playButtonScaleY;
	public TweenPosition
		glareEffect;
	public Material
		queueMaterial;
	[Header("UI Text to color references")]
	public Text
		unitNameText, 
		rarityText;
	public Text
		levelText,
		cardsText,
		expText;
	public Text
		shieldText;
	[Header("Model references")]
	public Transform
		modelParent;
	public Material
		modelMaterial;
	public RuntimeAnimatorController
		idleController,
		idleSkinnyController;
	[Header("Data")]
	public UnitData
		unitData;
		
	public UnitSelectionScreen selectionScreen {get;set;}

	Rect
		screenRect;
	RectTransform
		rectTransform;
	Camera
		mainCamera;
	List<Transform> models = new List<Transform>();
	/// <summary>
	/// The last index shown by SetSkin, or -1 before the first call. ChangeSkinButton advances from
	/// it.
	/// </summary>
	int previewSkinIndex = -1;
    [HideInInspector]
    public AnimationClip[] comboClips = new AnimationClip[2];
	CharacterIdleManager myIdleManager;
	SkinnedMeshRenderer myRenderer;
	public CharacterIdleManager MyIdleManager {
		get {
			return myIdleManager;
		}
	}
	/// <summary>
	/// True while a skin that is not unlocked is displayed. SetSkin does not save the choice while
	/// it is set.
	/// </summary>
	bool
		isPreviewingSkin;
	Coroutine
		levelUpAnimCoroutine;
	#region Init
	/// <summary>
	/// Runs again on the same card, so each button's listeners are cleared before being added.
	/// </summary>
	public void Init (UnitData data, bool initButtons = true, bool tryMe = false) {
		// Stretches the message's parent over its own parent and moves it 300 units toward the
		// camera on z.
		if (messageText != null){ 
			RectTransform _parentRect = messageText.transform.parent.GetComponent<RectTransform>();
			_parentRect.anchorMin = Vector2.zero;
			_parentRect.anchorMax = Vector2.one;
			_parentRect.anchoredPosition3D = new Vector3(0f, 0f, -300f);
		}
		unitData = data;
		if (skinButton) {
			skinButton.gameObject.SetActive(false);
		}
		//setup for different units
		unitNameText.text = unitData.unitName;
		// Any rarity other than Common or Rare gets the epic label.
		if (unitData.unitRarity == Rarity.Common) {
			rarityText.text = ScriptLocalization.Get("rarityCommon");
		} else if (unitData.unitRarity == Rarity.Rare) {
			rarityText.text = ScriptLocalization.Get("rarityRare");
		} else {
			rarityText.text = ScriptLocalization.Get("rarityEpic");
		}
		SetVariableData();

		Color
			nameColor = Color.white,
			otherColor = Color.white;
		// A rarity not listed here keeps white for both colors.
		switch (unitData.unitRarity) {
			case Rarity.Common:
				nameColor = Color.white;
				otherColor = new Color(0.023529412f,0.6039216f,0.60784316f);
				break;
			case Rarity.Rare:
				nameColor = Color.yellow;
				otherColor = new Color(0.23529412f,0.13725491f,0.06666667f);
				break;
			case Rarity.Epic:
				nameColor = new Color(0.7254902f, 0.13725491f, 0.54901963f);
				otherColor = Color.white;
				break;
		}

		unitNameText.color = nameColor;
		cardsText.color = otherColor;
		expText.color = otherColor;
		shieldText.color = otherColor;
		rarityText.color = otherColor;

		bool hasUpgradeTimer = false;
		// Listeners run in the order they are added, so the unit is selected before the screen
		// switches or the game starts.
		if (initButtons && !Singleton<GameSettings>.Instance.isLocalGameOnly) {
			unitButton.onClick.RemoveAllListeners();
			unitButton.onClick.AddListener(() => {
				//select unit on preview
				selectionScreen.SelectUnit(unitData.uniqueID);
			});
			unitButton.onClick.AddListener(() => {
				Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UpgradeScreen);
			});
			unitButton.onClick.AddListener(()=>{
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
			});

			upgradeButton.onClick.RemoveAllListeners();
			upgradeButton.onClick.AddListener(() => {
				//select unit on preview
				selectionScreen.SelectUnit(unitData.uniqueID);
			});
			upgradeButton.onClick.AddListener(() => {
				Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UpgradeScreen);
			});
			upgradeButton.onClick.AddListener(()=>{
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
			});

			playButton.onClick.RemoveAllListeners();
			playButton.onClick.AddListener(() => {
				//select unit on preview
				selectionScreen.SelectUnit(unitData.uniqueID);
			});
			playButton.onClick.AddListener(() => {
				selectionScreen.GoToGame();
			});
			playButton.onClick.AddListener(()=>{
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
			});
			// Added only until play has been pressed once. The saved flag also stops the pulse
			// that Update restarts.
			if(!Singleton<GameSettings>.Instance.saveData.playPressedAtLeastOnce){
				playButton.onClick.AddListener(() => {
					Singleton<GameSettings>.Instance.saveData.playPressedAtLeastOnce = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
					Singleton<GameSettings>.Instance.SaveAll();

				});
			}

			lockImage.enabled = false;
			// Level 10 is treated as the maximum, so the button reads as view instead of upgrade.
			if (unitData.Level == 10) {
				upgradeButton.GetComponentInChildren<Text>().text = ScriptLocalization.Get("buttonView");
			}

			// A pending upgrade has both a new level and a completion time. The timer then
			// replaces the upgrade and play buttons.
			if (data.newLevel > 0 && data.upgradeCompleteTime > 0) {
				timerGO.SetActive(true);
				upgradeButton.gameObject.SetActive(false);
				ConfigureTimer();
				playButton.gameObject.SetActive(false);
				hasUpgradeTimer = true;
			} else {
				timerGO.SetActive(false);
                // The buttons are reactivated only on the unit selection screen; elsewhere they
                // keep their current state.
                if(UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection)){
				    upgradeButton.gameObject.SetActive(true);

					// if user has previously selected a area then must disable other units
					// we must ignore local multiplayer
					if(Singleton<GameSettings>.Instance.selectedArea > 0 && unitData.area != Singleton<GameSettings>.Instance.selectedArea && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame){
						playButton.gameObject.SetActive(false);
					}else{
				    	playButton.gameObject.SetActive(true);
					}
                }
			}

		} else {
			// Reached when buttons are not initialised or the game is local-only; the unit button
			// is disabled here.
			unitButton.enabled = false;
			unitButton.onClick.RemoveAllListeners();
			upgradeButton.gameObject.SetActive(false);
			if (Singleton<GameSettings>.Instance.isLocalGameOnly) {
				playButton.onClick.RemoveAllListeners();
				playButton.onClick.AddListener(() => {
					//select unit on preview
					selectionScreen.SelectUnit(unitData.uniqueID);
				});
				playButton.onClick.AddListener(() => {
					selectionScreen.GoToGame();
				});
				playButton.onClick.AddListener(()=>{
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
				});

				playButton.gameObject.SetActive(true);
			} else {
				playButton.gameObject.SetActive(false);
				// A try-me card plays through an ad instead of the play button.
				if (tryMe) {
					tryButton.gameObject.SetActive(true);
					tryButton.onClick.RemoveAllListeners();
					tryButton.onClick.AddListener(() => {
						//select unit on preview
						selectionScreen.SelectUnit(unitData.uniqueID);
					});
					tryButton.onClick.AddListener(() => {
						selectionScreen.ShowAdBeforeGame();
					});
					tryButton.onClick.AddListener(()=>{
						Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
					});
				}
			}

			// A card stays locked only with no cards, level 1 or below, and not local-only. Taps
			// on the locked card add a no-money sound.
			if (data.cards > 0 || data.Level > 1 || Singleton<GameSettings>.Instance.isLocalGameOnly) {
				lockImage.enabled = false;
			} else {
				lockImage.enabled = true;
				unitButton.onClick.AddListener(() => {
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
				});
			}
			if (data.newLevel > 0 && data.upgradeCompleteTime > 0) {
				ConfigureTimer();
				hasUpgradeTimer = true;
			} else {
				timerGO.SetActive(false);
			}
		}
		// A level 1 unit with no cards, online, always re-enables the unit button and appends the
		// unlock hint, whichever branch ran above.
		if (data.Level == 1 && data.cards == 0 && messageText != null && !Singleton<GameSettings>.Instance.isLocalGameOnly) {
			unitButton.enabled = true;
			unitButton.onClick.AddListener(() => {
				ShowUnlockFromChestText();
			});
		}

		// Card backgrounds are Resources sprites named after the rarity enum value.
		cardBackground.sprite = Resources.Load(unitData.unitRarity.ToString(),typeof(Sprite)) as Sprite;
		//instantiate the unit model
		Transform
			toInstantiate = Resources.Load("Units/" + unitData.prefab, typeof(Transform)) as Transform;
		// A missing prefab falls back to a fixed model so the card still shows something.
		if (toInstantiate == null) {
			toInstantiate = Resources.Load("Units/Medium/Jordan", typeof(Transform)) as Transform;
			Debug.LogError(unitData.prefab + " model cannot be loaded. Please check if it exists. (Using Jordan instead)");
		}

		// Later Init calls reuse the models until Deinitialize clears the list. Each skin parent
		// is moved under modelParent before the prefab instance is destroyed, which is why it
		// survives.
		if (models.Count == 0) { //only load models once
			Transform unit = Instantiate(toInstantiate, Vector3.zero, Quaternion.identity);
			BaseUnit _baseUnit = unit.GetComponent<BaseUnit>();
			for (int i = 0; i < _baseUnit.skinParents.Length; i++) {
				Transform modelInstance = _baseUnit.skinParents[i].transform;
				modelInstance.SetParent(modelParent, false);
				modelInstance.gameObject.AddComponent<Animator>();
				modelInstance.gameObject.AddComponent<DummyComboReceiver>();
				modelInstance.gameObject.AddComponent<CharacterIdleManager>();
				models.Add(modelInstance);
			}
            comboClips[0] = _baseUnit.combos.comboClips[0];
            comboClips[1] = _baseUnit.combos.comboClips[1];
			Destroy(_baseUnit.gameObject);
		}
		// The skin button appears only with more than one skin, the upgrade screen next and no
		// running upgrade timer.
		if (models.Count > 1 && (UIScreenController.IsNextScreen(UIScreenType.UpgradeScreen)) && skinButton && !hasUpgradeTimer) {
			skinButton.gameObject.SetActive(true);
		}
		SetSkin(data.skinIndex);
	}
	#endregion

	#region Skin
	public void SetSkin (int index) {
		for (int i = 0; i < models.Count; i++) {
			models[i].gameObject.SetActive(false);
		}
		// An index past the last model falls back to skin 0.
		if (index >= models.Count) { //one index is missing
			index = 0;
		}

		models[index].gameObject.SetActive(true);

		if (skinText) {
			// Shown one-based, so index 0 reads as skin 1.
			skinText.text = string.Format(ScriptLocalization.Get("buttonSkin"), (index + 1).ToString());
		}

		myIdleManager = models[index].GetComponent<CharacterIdleManager>();
		// Unit IDs below 200 use the skinny idle controller.
		if (unitData.uniqueID < 200) { //skinny
			myIdleManager.SetController(idleSkinnyController);
			myIdleManager.SetSkinnyType();
		} else {
			myIdleManager.SetController(idleController);
		}

		// Depends on lockImage, which Init sets before calling SetSkin; locked cards get an
		// inactive idle manager.
		myIdleManager.SetActive (!lockImage.enabled);
		// Saves only real choices that change the skin: to the database, to GameSettings and to
		// the local data.
		if (!isPreviewingSkin && unitData.skinIndex != index) {
			Singleton<DatabaseHandler>.Instance.RequestSkinUpdate(unitData.uniqueID, index);
			Singleton<GameSettings>.Instance.SetUnitSkin(unitData.uniqueID, index);
			unitData.skinIndex = index;
		}

		previewSkinIndex = index;
	}
	#endregion

	#region Unlock Event
	void PlayUpgradeSound () {
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.upgrade);
	}
	#endregion

	#region Unit or Level Lock
	void ShowUnlockFromChestText () {
		messageText.ShowMessage(ScriptLocalization.Get("unlocksHint"));
	}

	void ConfigureTimer () {
		// The remaining time is the completion time minus the current server time.
		int _diffUpgrade = unitData.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime;
		timerGO.SetActive(true);
		timer.Init(_diffUpgrade);
		timer.StartTimer();
	}
	#endregion

	#region Card Data
	void SetVariableData () {
		UnitLevelData _data = unitData.GetNextLevelData();
		if (!unitData.playUpgradeAnim) {
			// Skipped while a level-up animation is pending, so the animation itself can reveal
			// the new level.
			levelText.text = unitData.Level == 10 ? ScriptLocalization.Get("levelMaxTitle") : string.Format(ScriptLocalization.Get("levelTitle"), unitData.Level.ToString());
		}
		cardsText.text = unitData.cards + "/" + _data.requiredCards.ToString();
		float _exp = unitData.exp;
		// Exp is clamped only for display: 150 exp against 100 required shows "100/100". The check
		// below still uses the raw value.
		if (_exp > _data.requiredExp) {
			_exp = _data.requiredExp;
		}
		expText.text = _exp + "/" + _data.requiredExp.ToString();
		cardsOkayImage.enabled = (unitData.cards >= _data.requiredCards);
		expOkayImage.enabled = (unitData.exp >= _data.requiredExp);
		// The shake and pulse effects on the upgrade button are optional components, toggled only
		// if present.
		if (cardsOkayImage.enabled && expOkayImage.enabled) {
			if (upgradeButton.GetComponent<SmoothShake>()) {
				upgradeButton.GetComponent<SmoothShake>().enabled = true;
			}
			if (upgradeButton.GetComponent<ScalePulseUIObject>()) {
				upgradeButton.GetComponent<ScalePulseUIObject>().enabled = true;
			}
		} else {
			if (upgradeButton.GetComponent<SmoothShake>()) {
				upgradeButton.GetComponent<SmoothShake>().enabled = false;
			}
			if (upgradeButton.GetComponent<ScalePulseUIObject>()) {
				upgradeButton.GetComponent<ScalePulseUIObject>().enabled = false;
			}
		}
		int _shieldDuration = (int)unitData.GetCurrentLevelData().shieldDuration;
		shieldText.text = Functions.FormatToTime(_shieldDuration, false, true, false);
	}


	public void RefreshData () {
		SetVariableData();
	}
	#endregion

	#region Logic
	public bool IsReadyToLevelUp () {
		UnitLevelData _data = unitData.GetNextLevelData();
		// A running upgrade timer blocks a level-up even when the cards and exp suffice.
		if (unitData.cards >= _data.requiredCards && unitData.exp >= _data.requiredExp && !timerGO.activeInHierarchy) {
			return true;
		}
		return false;
	}
	#endregion

	#region Deinit
	public void Deinitialize () {
		for (int i = 0; i < models.Count; i++) {
			// Clearing the list makes the next Init instantiate the prefab again.
			DestroyImmediate(models[i].gameObject);
		}
		models.Clear();
	}
	#endregion

	#region Level Up Animations
	public void PlayLevelUpAnimation (float delay = 0f) {
		Debug.Log("Playing level up anim");
		// Stops any earlier run so that two sequences never drive the same tweens.
		if (levelUpAnimCoroutine != null) {
			StopCoroutine(levelUpAnimCoroutine);
			levelUpAnimCoroutine = null;
		}
		levelUpAnimCoroutine = StartCoroutine(IE_LevelUpAnim(delay));
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.charLevelUp);
	}

	IEnumerator IE_LevelUpAnim (float delay) {
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}
		// Cleared both on this card and in the GameSettings copy, so the animation does not replay
		// on the next Init.
		unitData.playUpgradeAnim = false;
		UnitData _localData = Singleton<GameSettings>.Instance.GetUnitData(unitData.uniqueID);
		_localData.playUpgradeAnim = false;
		Singleton<GameSettings>.Instance.SetUnitData(_localData);
		// Cleared this early, so a new call during the remaining steps starts a second run without
		// stopping this one.
		levelUpAnimCoroutine = null;
		glareEffect.PlayForward(true);
		messageText.ShowMessage(ScriptLocalization.Get("levelUp"));
		// Sequence: glare, 1 s wait, corner scale in for 0.5 s, level text fades out for 0.75 s,
		// text swap, fade and scale in, corner reverses, counters refresh.
		yield return new WaitForSeconds(1f);
		redCornerScale.duration = 0.5f;
		redCornerScale.PlayForwardFromStart();
		while (redCornerScale.isRunning) {
			yield return null;
		}
		levelTextAlpha.duration = 0.75f;
		levelTextAlpha.PlayReverseFromEnd();
		while (levelTextAlpha.isRunning) {
			yield return null;
		}
		levelText.text = unitData.Level == 10 ? ScriptLocalization.Get("levelMaxTitle") : string.Format(ScriptLocalization.Get("levelTitle"), unitData.Level.ToString());
		levelTextAlpha.duration = 0.75f;
		levelTextScale.duration = 0.75f;
		levelTextAlpha.PlayForwardFromStart();
		levelTextScale.PlayForwardFromStart();
		while (levelTextAlpha.isRunning) {
			yield return null;
		}
		redCornerScale.PlayReverseFromEnd();
		while (redCornerScale.isRunning) {
			yield return null;
		}
		SetVariableData();
	}

	void PlayPlayButtonAnimation () {
		StartCoroutine(IE_PlayButtonAnimation());
	}

	/// <summary>
	/// The Y scale starts 0.25 s after the X scale.
	/// </summary>
	IEnumerator IE_PlayButtonAnimation () {
		playButtonScaleX.PlayForwardFromStart();
		yield return new WaitForSeconds(0.25f);
		playButtonScaleY.PlayForwardFromStart();
	}
	#endregion

	#region Unity
	void Update () {
		// Restarts the play button animation each time the X tween ends, until play has been
		// pressed once.
		if(!Singleton<GameSettings>.Instance.saveData.playPressedAtLeastOnce && playButton!=null && playButton.gameObject.activeSelf && !playButtonScaleX.isRunning){
			PlayPlayButtonAnimation();
		}
	}
	#endregion
	public void SetQueueMaterial () {
		cardBackground.material = queueMaterial;
		cardsOkayImage.material = queueMaterial;
		expOkayImage.material = queueMaterial;
		unitNameText.material = queueMaterial;
		rarityText.material = queueMaterial;
		cardsText.material = queueMaterial;
		levelText.material = queueMaterial;
		expText.material = queueMaterial;
		shieldText.material = queueMaterial;
		redCornerImage.material = queueMaterial;
		upgradeButton.GetComponent<Image>().material = queueMaterial;
		upgradeButton.GetComponentInChildren<Text>().material = queueMaterial;
	}

	public int GetSkinCount () {
		return models.Count;
	}
	/// <summary>
	/// The next index wraps: with 3 skins and preview 2, the next index is 0. Skin 0 is always
	/// treated as unlocked.
	/// </summary>
	public void ChangeSkinButton () {
		int _nextIndex = previewSkinIndex + 1;
		if (_nextIndex >= models.Count) {
			_nextIndex = 0;
		}
		// A second press while previewing a locked skin opens the skin popup for that skin instead
		// of advancing.
		if (isPreviewingSkin) {
			Singleton<PopupManager>.Instance.ShowSkinPopup(previewSkinIndex, unitData.uniqueID, models[previewSkinIndex]);
			isPreviewingSkin = false;
		} else if (_nextIndex > 0 && (unitData.unlockedSkins == null || !unitData.unlockedSkins.Contains(_nextIndex))) {
			isPreviewingSkin = true;
			SetSkin(_nextIndex);
		} else {
			isPreviewingSkin = false;
			SetSkin(_nextIndex);
		}
	}
}
