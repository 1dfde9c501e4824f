/*
 * Runs a chest-opening popup: the chest walks in, each tap kicks out one reward card, and a
 * summary grid of every revealed card appears before the player collects. Show resets state, swaps
 * the canvas camera, turns the popup's custom data into a queue of CardData and starts the
 * walk-in. ExecuteTap is the single tap entry point: it skips the walk-in, skips or finishes the
 * active card, moves finished cards into the summary rows, and dequeues the next card until the
 * queue is empty. For each card, IE_ContainerUpdate slides in a counter, plays a reward effect and
 * counts the shown total up from its pre-chest value. Collecting waits for a database request and
 * hides only on success, after which DeactivateGameObject restores the camera and menus.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
public class ChestOpenPopup : PopupTemplate
{
	/// <summary>
	/// One reward entry. unitID is 0 for coins and gems, random in 0..7 for consumables, and the
	/// unit's ID for Common, Rare and Epic cards.
	/// </summary>
	public struct CardData
	{
		public int count;
		public int unitID;
		public CardType cardType;
	}

	[Header("References")]
	public Card cardPrefab;
	public GameObject[] chars;
	public GameObject[] chestObjects;
	public Transform chestShadow;
	public Animator[] animators;
	[Space]
	public Transform cardParent;
	public Canvas canvas;
	/// <summary>
	/// Multiplies Time.deltaTime in IE_ContainerUpdate's slide. At 1.8 the slide's t goes from 0 to
	/// 1 in about 0.56 s.
	/// </summary>
	public float cardSpeed = 1.8f;
	public Camera cameraToSwitchTo;
	public Transform cardFromTransform;
	public Transform cardToTransform;
	[Space]
	public RectTransform moveParent;

	//summary related
	[Header("Summary")]
	public GameObject cardsOpenGO;
	public GameObject summaryGO;
	public RectTransform row1Parent;
	public RectTransform row2Parent;
	public AnimationCurve scaleCurve;
	public RectTransform collectButtonTransform;
	public Button collect;


	/// <summary>
	/// Rewards still to reveal. GetCardsData fills it as coins, gems, consumables, then commons,
	/// rares and epics, and ExecuteTap dequeues one per tap.
	/// </summary>
	private Queue<CardData> cardsList = new Queue<CardData>();
	/// <summary>
	/// Canvas camera saved in Show and put back in DeactivateGameObject.
	/// </summary>
	private Camera origCamera;
	private int currencyType;
	private bool skipSummary;
	/// <summary>
	/// Cards already revealed, in reveal order. The first cardsPerRow go to row1Parent and the rest
	/// to row2Parent. The next Show destroys them.
	/// </summary>
	private List<Card> summaryCards = new List<Card>();
	private int cardsPerRow = 6;

	//scale card effect
	private Card activeCard;
	/// <summary>
	/// Consumables granted by this chest. IE_WalkIn subtracts it from the player's total so the
	/// counter starts at the pre-chest value.
	/// </summary>
	private int totalConsumablesFromChest;

	[Header("Nevim neptej se")]
	public Transform otherToPivot;
	public Transform otherContainer;
	public GameObject coinsGo;
	public GameObject gemsGo;
	public GameObject cardsGo;
	public GameObject consumablesGo;
	public Transform expTarget;
	public Image expOkayImage;
	public RewardEffectAfterscreen rewardEffect;
	public Afterscreen.Shake coinsShake;
	public Afterscreen.Shake gemsShake;
	public Afterscreen.Shake cardsShake;
	public Afterscreen.Shake consumablesShake;
	public Text coinsText;
	public Text gemsText;
	public Text cardsText;
	public Text consumablesText;
	public Image coinsIcon;
	public Image gemsIcon;
	public Sprite cardsSprite;
	public Sprite consumableSprite;
	public UnitMenuSettings unitCard;
	public AnimationCurve rewardEffectPlusScale;
	public Color cardsColor;
	public Color coinsColor;
	public Color gemsColor;
	public Color consumableColor;
	/// <summary>
	/// Consumable count shown before the current card is counted in. ExecuteTap raises it by each
	/// consumable card's count as that card moves to the summary.
	/// </summary>
	private int consumablesBaseCount;

	public Image lockLoop;
	public Image lockBody;
	public Transform lockUpVector;
	public Text infoText;
	public Transform plusContainer;
	public Text plusText;
	public AnimationCurve lockCurve;


	/// <summary>
	/// Set by a tap during the walk-in so IE_WalkIn jumps to its end position.
	/// </summary>
	private bool skipWalkIn;
	/// <summary>
	/// Set by DropAndKickOpen. Until then, taps only skip the walk-in.
	/// </summary>
	private bool walkInEnded;
	/// <summary>
	/// Handles kept so a running animation can be stopped before another one starts on the same
	/// objects.
	/// </summary>
	private Coroutine lockUpdateCoroutine;
	private Coroutine containerUpdateCoroutine;
	private Coroutine plusContainerCoroutine;
	private Coroutine cardScaleCoroutine;

	public override void Show ()
	{
		base.Show ();
		// The currency bar and its back button stay hidden while the popup is open.
		// DeactivateGameObject and IE_Collect show them again.
		Singleton<CurrencyBar>.Instance.SetVisibility(false);
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
		if(Singleton<UIMenuBar>.Instance.isShown)
		{
			Singleton<UIMenuBar>.Instance.Hide();
		}

		// Stays inactive until ShowAnimationComplete, and IE_WalkIn waits on that before firing
		// ChestDrop.
		moveParent.gameObject.SetActive(false);
		cameraToSwitchTo.enabled = true;
		// Save the camera before swapping, because DeactivateGameObject restores exactly this
		// value.
		origCamera = canvas.worldCamera;
		canvas.worldCamera = cameraToSwitchTo;
		skipWalkIn = false;
		walkInEnded = false;

		// Stays false until IE_Collect gets a successful collect, so the popup cannot be hidden
		// before the reward is claimed.
		Singleton<PopupManager>.Instance.CanHide = false;

		cardsOpenGO.SetActive(true);
		summaryGO.SetActive(false);
		skipSummary = false;
		// Cards from a previous opening are destroyed. Null entries are skipped in case they were
		// already destroyed.
		summaryCards.ForEach(x=>{if(x!=null)Destroy(x.gameObject);});
		summaryCards.Clear();

		// Order matters: ActivateRelevantGOs reads popupData.chestType, and ParseCustomData sets
		// totalConsumablesFromChest, which IE_WalkIn reads once the walk-in finishes.
		ActivateRelevantGOs();
		ParseCustomData();
		PlayWalkIn();

		// All counter groups and pop-ups start hidden or at zero scale. IE_ContainerUpdate and
		// IE_UpdateSummary bring them in later.
		coinsGo.SetActive(false);
		gemsGo.SetActive(false);
		cardsGo.SetActive(false);
		consumablesGo.SetActive(false);
		plusContainer.localScale = Vector3.zero;
		collectButtonTransform.localScale = Vector3.zero;


		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestConsumables(0));


	}

	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();
		// Activating moveParent releases IE_WalkIn's wait loop.
		moveParent.gameObject.SetActive(true);
	}

	//walk in chest
	private void PlayWalkIn()
	{
		StartCoroutine(IE_WalkIn());
	}
	/// <summary>
	/// Moves moveParent from (-400,-280) to (250,-300) at 300 units per second in fixed steps. The
	/// distance is about 650.3, so with a 0.02 s fixed step t grows by about 0.0092 per step and
	/// the walk takes about 2.2 s.
	/// </summary>
	private IEnumerator IE_WalkIn()
	{
		float speed = 300;
		Vector2 fromPos = new Vector2(-400, -280);
		Vector2 toPos = new Vector2(250, -300);

		float t = 0;
		float totalDist = Vector2.Distance(fromPos, toPos);
		WaitForFixedUpdate wffu = new WaitForFixedUpdate();

		moveParent.anchoredPosition = fromPos;
		// Ends within 1 unit of the target or when a tap sets skipWalkIn.
		while(Vector2.Distance(moveParent.anchoredPosition, toPos) > 1 && !skipWalkIn)
		{
			moveParent.anchoredPosition = Vector2.Lerp(fromPos, toPos, t);
			t += Time.fixedDeltaTime * speed / totalDist;
			yield return wffu;
		}

		// Snap to the exact end point so a skipped walk-in still finishes in place.
		moveParent.anchoredPosition = Vector2.Lerp(fromPos, toPos, 1f);

		// The chest cannot drop before ShowAnimationComplete has activated moveParent.
		while(moveParent.gameObject.activeSelf == false)
		{
			yield return null;
		}

		SetTrigger("ChestDrop");	

		// Example: the player has 12 consumables, 3 of them from this chest, so the counter starts
		// at 9.
		int total = Singleton<GameSettings>.Instance.playerData.consumables;
		consumablesBaseCount = total - totalConsumablesFromChest;
		consumablesText.text = consumablesBaseCount.ToString();

	}
	/// <summary>
	/// Fires the trigger on every animator in the array.
	/// </summary>
	private void SetTrigger(string triggerName)
	{
		for(int a = 0; a < animators.Length; a ++)
		{
			animators[a].SetTrigger(triggerName);
		}
	}

	private void DisableAllChests()
	{
		for(int a = 0; a < chestObjects.Length; a ++)
		{
			chestObjects[a].SetActive(false);
		}
	}
	/// <summary>
	/// Shows only the chest whose array index equals the chestType value and hides the rest. It
	/// also parents the shadow to that chest at zero scale until ChestThrow grows it, and shows one
	/// randomly chosen character.
	/// </summary>
	private void ActivateRelevantGOs()
	{
		bool chestFound = false;
		int index = (int)popupData.chestType;
		for(int a = 0; a < chestObjects.Length; a ++)
		{
			if(a == index)
			{
				chestFound = true;
				chestObjects[a].SetActive(true);
			}
			else
			{
				chestObjects[a].SetActive(false);
			}
		}

		// If no index matched, the shadow falls back to the first chest.
		chestShadow.parent = chestObjects[chestFound ? index : 0].transform;
		chestShadow.localScale = Vector3.zero;
		chestShadow.localPosition = Vector3.zero;

		// A none chest type with no matching index still shows the first chest object.
		if(popupData.chestType == ChestRarity.none && !chestFound)
		{
			chestObjects[0].SetActive(true);
		}
	
		// The integer Random.Range excludes its upper bound, so any index of chars can be picked.
		int ind = UnityEngine.Random.Range(0, chars.Length);
		for(int a = 0; a < chars.Length; a ++)
		{
			if(a == ind)
			{
				chars[a].SetActive(true);
			}
			else 
			{
				chars[a].SetActive(false);
			}
		}
	}

	public override void Hide()
	{
		base.Hide();

		// Speeds up the fade-out. DeactivateGameObject resets it to 1 for the next opening.
		myAnimator.SetFloat("FadeOutMultiplier", 10);
	}

	public override void DeactivateGameObject ()
	{
		base.DeactivateGameObject ();

		Singleton<CurrencyBar>.Instance.SetVisibility(true);
		// The menu bar comes back only when the world map is the current screen.
		if(UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
		{
			Singleton<UIMenuBar>.Instance.Show();
		}

		cameraToSwitchTo.enabled = false;
		canvas.worldCamera = origCamera;

		// Only x is reset. IE_WalkIn sets the full position again on the next Show.
		Vector2 ap = moveParent.anchoredPosition;
		ap.x = 0;
		moveParent.anchoredPosition = ap;

		DisableAllChests();
		myAnimator.SetFloat("FadeOutMultiplier", 1);
	}

	private void ParseCustomData()
	{
		cardsList = GetCardsData((Dictionary<string, string>)popupData.customData);
	}
	/// <summary>
	/// Needs the keys coinsReward, gemsReward and consumables as integers, or int.Parse throws.
	/// common, rare and epic are optional comma-separated "unitID-count" pairs. For example,
	/// "3-5,7-2" gives unit 3 ×5 and unit 7 ×2.
	/// </summary>
	private Queue<CardData> GetCardsData(Dictionary<string, string> data)
	{
		Queue<CardData> newCardsData = new Queue<CardData>();

		//================================================coins
		int coins = int.Parse(data["coinsReward"]);
		CardData coinsData = new CardData{ unitID = 0, cardType = CardType.Coins, count = coins };

		//================================================gems
		int gems = int.Parse(data["gemsReward"]);
		CardData gemsData = new CardData{ unitID = 0, cardType = CardType.Gems, count = gems };

		//================================================consumables
		int crates = int.Parse(data["consumables"]);
		CardData consumablesData = new CardData { unitID = UnityEngine.Random.Range(0, 8), cardType = CardType.Consumable, count = crates };

		// Zero amounts of coins, gems or consumables get no card.
		if(coins > 0)
			newCardsData.Enqueue(coinsData);

		if(gems > 0)
			newCardsData.Enqueue(gemsData);

		if(crates > 0)
			newCardsData.Enqueue(consumablesData);

		// Stored even when it is zero, so the consumable counter base is always derived from this
		// chest.
		totalConsumablesFromChest = crates;

		//================================================cards
		string common = string.Empty;
		string rare = string.Empty;
		string epic = string.Empty;

		if(data.ContainsKey("common"))
			common = data["common"];
		
		if(data.ContainsKey("rare"))
			rare = data["rare"];
		
		if(data.ContainsKey("epic"))
			epic = data["epic"];
		
		// An empty string splits into one empty entry, which the checks below skip.
		string[] commons = common.Split(',');
		string[] rares = rare.Split(',');
		string[] epics = epic.Split(',');

		for(int a = 0; a < commons.Length; a ++)
		{
			if(!commons[a].Equals(string.Empty))
			{
				CardData cd = new CardData();
				string[] s = commons[a].Split('-');
				cd.unitID = int.Parse(s[0]);
				cd.count = int.Parse(s[1]);
				cd.cardType = CardType.Common;
				newCardsData.Enqueue(cd);
			}
		}

		for(int a = 0; a < rares.Length; a ++)
		{
			if(!rares[a].Equals(string.Empty))
			{
				CardData cd = new CardData();
				string[] s = rares[a].Split('-');
				cd.unitID = int.Parse(s[0]);
				cd.count = int.Parse(s[1]);
				cd.cardType = CardType.Rare;
				newCardsData.Enqueue(cd);
			}
		}

		for(int a = 0; a < epics.Length; a ++)
		{
			if(!epics[a].Equals(string.Empty))
			{
				CardData cd = new CardData();
				string[] s = epics[a].Split('-');
				cd.unitID = int.Parse(s[0]);
				cd.count = int.Parse(s[1]);
				cd.cardType = CardType.Epic;
				newCardsData.Enqueue(cd);
			}
		}

		// Sends one analytics reward event per queued entry, all with cause chest_open.
		foreach(CardData cd in newCardsData)
		{
			if(cd.cardType == CardType.Common || cd.cardType == CardType.Rare || cd.cardType == CardType.Epic)
			{
				Dictionary<string, object> pars = new Dictionary<string, object>(){
					{"type","card " + cd.cardType.ToString()},
					{"name",Singleton<GameSettings>.Instance.GetUnitData(cd.unitID).unitName},
					{"amount",cd.count},
					{"cause","chest_open"}
				};

				Analytics.Instance.Reward(pars);
			}
			else if(cd.cardType == CardType.Coins)
			{
				Dictionary<string, object> pars = new Dictionary<string, object>(){
					{"type","currency"},
					{"name","coins"},
					{"amount",cd.count},
					{"cause","chest_open"}
				};

				Analytics.Instance.Reward(pars);
			}
			else if(cd.cardType == CardType.Gems)
			{
				Dictionary<string, object> pars = new Dictionary<string, object>(){
					{"type","currency"},
					{"name","gems"},
					{"amount",cd.count},
					{"cause","chest_open"}
				};

				Analytics.Instance.Reward(pars);
			}
			else if(cd.cardType == CardType.Consumable)
			{
				Dictionary<string, object> pars = new Dictionary<string, object>(){
					{"type","consumable"},
					{"name","defense card"},
					{"amount",cd.count},
					{"cause","chest_open"}
				};

				Analytics.Instance.Reward(pars);
			}
		}

		return newCardsData;
	}

	/// <summary>
	/// On the first call, moves the shadow up to its chest's grandparent so it stops following the
	/// chest. It then marks the walk-in as done and handles the tap, which reveals the first card.
	/// </summary>
	public void DropAndKickOpen()
	{
		if(walkInEnded == false)
		{
			chestShadow.parent = chestShadow.parent.parent.parent;
		}
		walkInEnded = true;
		ExecuteTap();
	}

	/// <summary>
	/// Tap state machine. During the walk-in it skips it. While a card animates it skips that
	/// animation. Otherwise it files the finished card and reveals the next one, or shows the
	/// summary. In the summary it skips the summary animation.
	/// </summary>
	public void ExecuteTap()
	{
		//container rewards
		if (cardsOpenGO.activeSelf)
		{
			if(walkInEnded == false)	
			{
				skipWalkIn = true;	
			}
			else
			{
				// A tap on a still-animating card only finishes its animation and does not
				// advance.
				if(activeCard != null && !activeCard.AnimationEnded)
				{
					activeCard.SkipAnimation();
					return;
				}
				else
				{
					if(activeCard != null)
					{
						PutToSummary(activeCard);
						if(activeCard.cd.cardType == CardType.Consumable)
						{
							// The next consumable card's counter then starts from the total that
							// already includes this card.
							consumablesBaseCount += activeCard.cd.count;
						}
					}

					// The previous card's container animation and shrink are stopped before the next
					// card begins, so two coroutines never drive the same container or card.
					if(containerUpdateCoroutine != null)
					{
						StopCoroutine(containerUpdateCoroutine);
						containerUpdateCoroutine = null;
					}
					if(cardScaleCoroutine != null)
					{
						StopCoroutine(cardScaleCoroutine);
						cardScaleCoroutine = null;
					}

					// An empty queue leads straight to the summary. The last card was already
					// filed above.
					if(cardsList.Count > 0)
					{
						InstantiateCard(cardsList.Dequeue());
						SetTrigger("ChestKick");
						Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestKick);
					}
					else
					{
						SwitchToSummary();
					}
				}
			}
		}
		else	//summary
		{
			SkipSummary();
		}
	}

	/// <summary>
	/// Grows the chest shadow from 0 to about 1 over roughly a third of a second.
	/// </summary>
	public void ChestThrow()
	{
		StartCoroutine(IE_ChestShadowUpdate());
	}
	private IEnumerator IE_ChestShadowUpdate()
	{
		float t = 0;
		while(t < 1f)
		{
			t += Time.deltaTime * 3f;
			chestShadow.localScale = Vector3.one * t;
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// The second row is shown only with more than cardsPerRow cards. With 7 cards, the 7th sits
	/// alone in row 2.
	/// </summary>
	private void SwitchToSummary()
	{
		cardsOpenGO.SetActive(false);
		summaryGO.SetActive(true);
		row2Parent.gameObject.SetActive(summaryCards.Count > this.cardsPerRow);
		StartCoroutine(IE_UpdateSummary());
	}
	/// <summary>
	/// The card's container is set to zero scale so IE_UpdateSummary can pop it in.
	/// </summary>
	private void PutToSummary(Card card)
	{
		summaryCards.Add(card);

		card.ShowExtraText();

		RectTransform parentRow = null;
		if(summaryCards.Count <= cardsPerRow)
		{
			parentRow = row1Parent;
		}
		else
		{
			parentRow = row2Parent;
		}

		card.transform.SetParent(parentRow, false);
		card.containerTransform.localScale = Vector3.zero;
		card.transform.localScale = Vector3.one;

		card.SetFinalCount();
	}
	/// <summary>
	/// Pops the summary cards in one at a time, then grows the collect button. Each card's t rises
	/// at Count per second, so with 4 cards each takes 0.25 s and all cards together take about 1
	/// s.
	/// </summary>
	private IEnumerator IE_UpdateSummary()
	{
		float scaleSpeed = 1;
		float finalScale = 0.675f;

		for(int a = 0; a < summaryCards.Count; a ++)
		{
			float t = 0;
			Card c = summaryCards[a];

			if(skipSummary == false)
			{
				// Picks one of four spawn sounds, with cut points at 0.23, 0.46 and 0.7.
				float rand = UnityEngine.Random.value;
				if(rand < 0.23f)
				{
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.cardSpawn1);
				}
				else if(rand >= 0.23f && rand < 0.46f)
				{
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.cardSpawn2);
				}
				else if(rand >= 0.46f && rand < 0.7f)
				{
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.cardSpawn3);
				}
				else
				{
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.cardSpawn4);
				}
			}

			while(t < 1 && skipSummary == false)
			{
				t += Time.deltaTime * scaleSpeed * summaryCards.Count;
				c.containerTransform.localScale = Vector3.one * finalScale * scaleCurve.Evaluate(t);
				yield return null;
			}
			c.containerTransform.localScale = Vector3.one * finalScale;
		}

		// The collect button grows over 0.5 s unless the summary was skipped.
		if(skipSummary == false)
		{
			float t = 0;
			float dur = 0.5f;
			while(t < dur && skipSummary == false)
			{
				collectButtonTransform.localScale = Vector3.one * scaleCurve.Evaluate(t/dur);
				t += Time.deltaTime;
				yield return null;
			}
		}

		// Sets final scales whether the animation finished or was skipped.
		for(int a = 0; a < summaryCards.Count; a ++)
		{
			summaryCards[a].transform.localScale = Vector3.one;
			summaryCards[a].containerTransform.localScale = Vector3.one*finalScale;
		}

		collectButtonTransform.localScale = Vector3.one;
		// Stays true afterwards, so later taps in the summary only set the flag again.
		skipSummary = true;
	}
	private void SkipSummary()
	{
		skipSummary = true;
	}
	
	/// <summary>
	/// The button is disabled until the database request returns, so a second collect cannot start
	/// meanwhile.
	/// </summary>
	public void HideSummary()
	{
		collect.interactable = false;
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.collectChest);
		StartCoroutine(IE_Collect());
	}
	private IEnumerator IE_Collect()
	{
		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCollectChestReward());

		// On failure the button is enabled again and the popup stays open, so the player can
		// retry.
		if(Singleton<DatabaseHandler>.Instance.collectChestRewardSuccess)
		{
			// The back button is shown again only when the popup was opened over the shop.
			if(Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Shop)
			{
				Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
			}
			
			collect.interactable = true;
			Singleton<PopupManager>.Instance.CanHide = true;
			Hide();
		}
		else
		{
			collect.interactable = true;
		}               				
	}

	//containers etc
	private void InstantiateCard(CardData cardData)
	{
		Card card = Instantiate(cardPrefab, -Vector3.forward*100, Quaternion.identity);
		card.transform.SetParent(cardParent, false);
		card.Init(cardData);
		card.mrScript.from = cardFromTransform.position;
		card.mrScript.to = cardToTransform.position;

		activeCard = card;

		// Stays Count for unknown card types. IE_ContainerUpdate then stops after the card's own
		// animation.
		RewardEffectType rewardType = RewardEffectType.Count;

		if(card.cd.cardType == CardType.Coins)
		{
			// Example: the player has 500 coins including a 120 reward, so the text shows 380 and
			// counts up to 500.
			coinsText.text = (Singleton<GameSettings>.Instance.playerData.coins - card.cd.count).ToString();
			rewardType = RewardEffectType.coin;
		}
		else if(card.cd.cardType == CardType.Gems)
		{
			gemsText.text = (Singleton<GameSettings>.Instance.playerData.gems - card.cd.count).ToString();
			rewardType = RewardEffectType.gem;
		}
		else if(card.cd.cardType == CardType.Common || card.cd.cardType == CardType.Rare || card.cd.cardType == CardType.Epic)
		{

			rewardType = RewardEffectType.exp;
			UnitData ud = Singleton<GameSettings>.Instance.GetUnitData(cardData.unitID);
			// The reward is subtracted before unitCard.Init so the unit card shows progress from
			// before this chest. upgradeAvailable adds it back for the check.
			ud.cards -= card.cd.count;
			unitCard.Deinitialize();
			unitCard.Init(ud, false, false);
			Functions.SetLayerRecursive(unitCard.transform, 4);
			activeCard.justUnlocked = ud.justUnlocked;
			activeCard.upgradeAvailable = ud.cards + card.cd.count >= ud.GetNextLevelData().requiredCards;
		}
		else if(card.cd.cardType == CardType.Consumable)
		{
			consumablesText.text = this.consumablesBaseCount.ToString();
			rewardType = RewardEffectType.consumable;
		}

		// Clears the previous card's effect, text and "+" pop-up before the new container starts.
		rewardEffect.Stop();
		infoText.text = string.Empty;

		if(plusContainerCoroutine != null)
			StopCoroutine(plusContainerCoroutine);

		plusContainer.localScale = Vector3.zero;

		containerUpdateCoroutine = StartCoroutine(
			IE_ContainerUpdate(rewardType, card.cd.count)
		);
	}

	/// <summary>
	/// Puts the container at x = 500, waits for the card's animation, shows the group for this
	/// reward type and slides it to x = -250 along scaleCurve. After 0.4 s it shrinks the card,
	/// pops the "+count" text and plays the reward effect, whose callback starts the count-up.
	/// </summary>
	private IEnumerator IE_ContainerUpdate(RewardEffectType type, int count)
	{
		RectTransform otherRect = otherContainer.GetComponent<RectTransform>();
		Vector2 resultVector = otherRect.anchoredPosition;

		lockBody.gameObject.SetActive(false);
		lockLoop.gameObject.SetActive(false);

		float fromX = 500;
		float toX = -250;
		float t = 0;
		// UnclampedLerp lets scaleCurve overshoot past either end.
		resultVector.x = Functions.UnclampedLerp(fromX, toX, scaleCurve.Evaluate(t));
		otherRect.anchoredPosition = resultVector;

		while(!activeCard.AnimationEnded)
		{
			yield return null;
		}

		if(type == RewardEffectType.coin)
		{
			coinsGo.SetActive(true);
			gemsGo.SetActive(false);
			cardsGo.SetActive(false);
			consumablesGo.SetActive(false);
		}
		else if(type == RewardEffectType.gem)
		{
			coinsGo.SetActive(false);
			gemsGo.SetActive(true);
			cardsGo.SetActive(false);
			consumablesGo.SetActive(false);
		}
		else if(type == RewardEffectType.exp)
		{
			coinsGo.SetActive(false);
			gemsGo.SetActive(false);
			cardsGo.SetActive(true);
			consumablesGo.SetActive(false);
			expOkayImage.transform.localScale = Vector3.zero;
			expOkayImage.enabled = true;
		}
		else if(type == RewardEffectType.consumable)
		{
			coinsGo.SetActive(false);
			gemsGo.SetActive(false);
			cardsGo.SetActive(false);
			consumablesGo.SetActive(true);
		}
		else
		{
			yield break;
		}

		while(t <= 1f)
		{
			resultVector.x = Functions.UnclampedLerp(fromX, toX, scaleCurve.Evaluate(t));
			t += Time.deltaTime * cardSpeed;
			otherRect.anchoredPosition = resultVector;	
			yield return null;		
		}

		yield return new WaitForSeconds(0.4f);

		cardScaleCoroutine = StartCoroutine(IE_CardScale());

		plusContainerCoroutine = StartCoroutine(IE_PlusContainerUpdate(type, count));

		if(type == RewardEffectType.coin)
		{
			yield return rewardEffect.Play(type, coinsIcon.transform, coinsShake, () => { StartRewardCountUp(coinsText, count, RewardEffectType.coin); });
		}
		else if(type == RewardEffectType.gem)
		{
			yield return rewardEffect.Play(type, gemsIcon.transform, gemsShake, () => { StartRewardCountUp(gemsText, count, RewardEffectType.gem); });
		}
		else if(type == RewardEffectType.consumable)
		{
			yield return rewardEffect.Play(type, coinsIcon.transform, consumablesShake, () => { StartRewardCountUp(consumablesText, count, RewardEffectType.consumable); });
		}
		else if(type == RewardEffectType.exp)
		{
			// A level 1 unit that was just unlocked first plays the lock-open animation and
			// rechecks achievements, waiting for the lock to finish.
			if(unitCard.unitData.Level == 1 && unitCard.unitData.justUnlocked)
			{
				if(lockUpdateCoroutine != null)
				{
					StopCoroutine(lockUpdateCoroutine);
				}
				lockUpdateCoroutine = StartCoroutine(IE_LockUnlock());
				Singleton<GameSettings>.Instance.isPausedAchievementUpdate = false;
				Singleton<GameSettings>.Instance.CheckCharacterAchievements(unitCard.unitData.uniqueID);

				yield return lockUpdateCoroutine;
			}

			yield return new WaitForSeconds(0.25f);

			yield return rewardEffect.Play(type, expTarget, cardsShake, () => 
				{ 
					StartRewardCountUp(cardsText, count, RewardEffectType.exp); 
					StartCoroutine(IE_StartCheckOkayImage(count));
				}
			);
		}

		// Cleared so ExecuteTap does not stop a finished coroutine.
		containerUpdateCoroutine = null;
	}

	/// <summary>
	/// Colors the "+count" text by reward type and scales the container along rewardEffectPlusScale
	/// over 0.25 s.
	/// </summary>
	private IEnumerator IE_PlusContainerUpdate(RewardEffectType type, int count)
	{
		if(type == RewardEffectType.coin)
		{
			plusText.color = coinsColor;
		}
		else if(type == RewardEffectType.gem)
		{
			plusText.color = gemsColor;
		}
		else if(type == RewardEffectType.exp)
		{
			plusText.color = cardsColor;
		}
		else if(type == RewardEffectType.consumable)
		{
			plusText.color = consumableColor;
		}

		float duration = 0.25f;
		float t = 0;

		plusText.text = "+"+count.ToString();

		while(t < duration)
		{
			t += Time.deltaTime;
			float scale = rewardEffectPlusScale.Evaluate(t / duration);
			plusContainer.transform.localScale = (new Vector3(scale,scale,scale));
			yield return null;
		}

		plusContainerCoroutine = null;
	}

	/// <summary>
	/// Shrinks the active card linearly to zero over 0.25 s. ExecuteTap stops it if the next tap
	/// comes first.
	/// </summary>
	private IEnumerator IE_CardScale()
	{
		float duration = 0.25f;
		float t = 0;

		while(t < duration)
		{
			t += Time.deltaTime;
			activeCard.transform.localScale = Vector3.one - (Vector3.one * (t/duration));
			yield return null;
		}

		activeCard.transform.localScale = Vector3.zero;
	}

	private void StopContainerUpdate()
	{
		if(containerUpdateCoroutine != null)
		{
			StopCoroutine(containerUpdateCoroutine);
			coinsGo.SetActive(false);
			gemsGo.SetActive(false);
			cardsGo.SetActive(false);
			rewardEffect.Stop();
		}
	}

	/// <summary>
	/// Raises the lock loop up to 25 units along lockUpVector.up over 0.6 s, pauses 0.2 s and fades
	/// both lock parts to transparent over 0.5 s. It then resets the loop position and pops in the
	/// localized unlocked title over 0.5 s.
	/// </summary>
	private IEnumerator IE_LockUnlock()
	{
		lockBody.gameObject.SetActive(true);
		lockLoop.gameObject.SetActive(true);
		lockLoop.color = lockBody.color = Color.white;

		float duration = 0.6f;
		float t = 0;
		Vector2 bp = lockLoop.rectTransform.anchoredPosition;
		float offset = 25;
		while(t < duration)
		{
			lockLoop.rectTransform.anchoredPosition = new Vector2(
				bp.x + lockUpVector.up.x * lockCurve.Evaluate(t / duration) * offset,
				bp.y + lockUpVector.up.y * lockCurve.Evaluate(t / duration) * offset);
			t += Time.deltaTime;
			yield return null;
		}

		yield return new WaitForSeconds(0.2f);

		t = 0;
		duration = 0.5f;

		while(t < duration)
		{
			Color c = Color.Lerp(Color.white, new Color(0,0,0,0), t / duration);
			lockLoop.color = c;
			lockBody.color = c;
			t += Time.deltaTime;
			yield return null;
		}

		lockBody.color = new Color(0,0,0,0);
		lockLoop.color = new Color(0,0,0,0);
		lockLoop.rectTransform.anchoredPosition = bp;

		t = 0;
		duration = 0.5f;
		infoText.text = ScriptLocalization.Get("unlockedTitle");
		while(t < duration)
		{
			t += Time.deltaTime;
			// The clamp makes the last frame evaluate the curve exactly at 1.
			t = Mathf.Clamp(t, 0, duration);
			float s = rewardEffectPlusScale.Evaluate(t / duration);
			infoText.rectTransform.localScale = new Vector3(s, s, s);
			yield return null;
		}

		this.lockUpdateCoroutine = null;
	}

	/// <summary>
	/// After 0.25 s, repeats the upgradeAvailable check from InstantiateCard. If it passes, it pops
	/// the okay image to 1.2× and the upgrade-available title along rewardEffectPlusScale.
	/// </summary>
	private IEnumerator IE_StartCheckOkayImage(int count)
	{
		yield return new WaitForSeconds(0.25f);

		if(unitCard.unitData.cards + count >= unitCard.unitData.GetNextLevelData().requiredCards)
		{
			float t = 0;
			float dur = 0.5f;

			infoText.text = ScriptLocalization.Get("upgradeAvailableTitle");

			while(t < dur)
			{
				t += Time.deltaTime;
				t = Mathf.Clamp(t, 0, dur);
				float s = rewardEffectPlusScale.Evaluate(t / dur);
				expOkayImage.transform.localScale = new Vector3(s*1.2f, s*1.2f, s*1.2f);
				infoText.rectTransform.localScale = new Vector3(s, s, s);
				yield return new WaitForEndOfFrame();
			}
		}
	}

	private void StartRewardCountUp(Text text, float countToAdd, RewardEffectType type)
	{
		StartCoroutine(IE_RewardCountUp(text, countToAdd, type));
	}
	/// <summary>
	/// Lowers a counter text by countToAdd, floored at 0. Exp texts keep the part after '/'. For
	/// example, "7/10" lowered by 3 becomes "4/10".
	/// </summary>
	private void InitRewardCountUp(Text text, float countToAdd, bool isExp = false)
	{
		float first = 0;
		string second = string.Empty;
		if(isExp)
		{
			string[] st = text.text.Split('/');
			first = int.Parse(st[0]);
			second = st[1];
		}
		else
		{
			first = int.Parse(text.text);
		}

		first = Mathf.Max(0 , first - countToAdd);

		if(isExp)
		{
			text.text = first.ToString("0") + "/" + second;
		}
		else
		{
			text.text = first.ToString("0");
		}
	}
	/// <summary>
	/// Parses the current text, using "have/need" for exp, and lerps the number to old plus
	/// countToAdd at 2 per second, which takes about 0.5 s. int.Parse throws if the text is not in
	/// that form.
	/// </summary>
	private IEnumerator IE_RewardCountUp(Text text, float countToAdd, RewardEffectType type)
	{
		float oldValue = 0;
		string rightSide = string.Empty;
		if(type == RewardEffectType.exp)
		{
			string[] vals = text.text.Split('/');
			oldValue = int.Parse(vals[0]);
			rightSide = vals[1];
		}
		else
		{
			oldValue = int.Parse(text.text);
		}

		float newValue = oldValue + countToAdd;
		float actualValue = oldValue;
		float t = 0;
		float lerpSpeed = 2.0f;

		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.coinCollect);

		while(t < 1)
		{
			actualValue = Mathf.Lerp(oldValue, newValue, t);
			t += Time.deltaTime * lerpSpeed;

			// Once Functions.IsInRange reports the value near the target, it snaps to the target
			// and ends the loop.
			if(Functions.IsInRange(actualValue, (int)newValue, 1f))
			{
				actualValue = newValue;
				t = 1;
			}

			if(type == RewardEffectType.exp)
			{
				float timeTillMaxScale = 0.2f;
				// Exp text grows to 1.5× over the first 0.2 of t, then scales back to 1 over 0.2 s
				// after the loop.
				text.transform.localScale = Vector3.one*Mathf.Lerp(1,1.5f, Mathf.Min(t, timeTillMaxScale) / timeTillMaxScale);
				text.text = actualValue.ToString("0") + "/" + rightSide;
			}
			else
			{
				text.text = actualValue.ToString("0");
			}
			yield return null;
		}

		if(type == RewardEffectType.exp)
		{
			text.text = newValue.ToString("0") + "/" + rightSide;

			t = 0;
			//scale down exp text
			float timeTillMaxScale = 0.2f;
			while(t < timeTillMaxScale)
			{
				text.transform.localScale = Vector3.one*Mathf.Lerp(1.5f,1, t / timeTillMaxScale);
				t += Time.deltaTime;
				yield return null;
			}
		}
		else
		{
			// Writes the exact target so the last frame does not leave a value short of it.
			text.text = newValue.ToString("0");
		}

	}
}
