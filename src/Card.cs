/*
 * Shows one card from a chest opening. Init picks the card face for the card's type, plays its
 * sound and fills the name and count text with that type's colours. For unit cards it also loads
 * an icon texture and starts a progress coroutine. That coroutine shows the unit's card total
 * minus this card's count, waits for the RotateScript animation to end, then counts the difference
 * down over 1.5 s. SetFinalCount jumps straight to the end state, and ShowExtraText adds an
 * upgrade or unlock label from flags the caller sets.
 */
using System;
using System.Collections;
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour
{
    [Header("GOs")]
    public GameObject[] cardGos;
    public GameObject sharedUI;
    public GameObject unitsUI;
    public GameObject currencyUI;

    [Header("Shared Refs")]
    public Text nameText;

    [Header("Units refs")]
    public Text countText;
    public Text progressBarText;
    public Transform progressBar;
    public GameObject progressBarParent;

    [Header("Currency refs")]
    public Text currencyCountText;

    [Header("Colors")]
    public ColorSettings[] unitsColors;
    public ColorSettings[] currencyColors;
    public ColorSettings[] consumableColors;

    [Header("Other")]
    public RotateScript mrScript;

    public Text extraText;

    [Header("Summary")]
    public Transform containerTransform;

    [HideInInspector]
    public bool AnimationEnded { get { return mrScript.AnimationEnded; } }

    [Serializable]
    public struct ColorSettings
    {
        public Color nameColor;
        public Color countColor;
    }

    [HideInInspector]
    public bool justUnlocked;
    [HideInInspector]
    public bool upgradeAvailable;
    [HideInInspector]
    public ChestOpenPopup.CardData cd;
    /// <summary>
    /// Set in Init from cardData.unitID. The progress methods read its cards and next-level
    /// requirement, so they must not run before Init.
    /// </summary>
    private UnitData ud;

    public void SkipAnimation()
    {
        mrScript.Skip();
    }

    public void Init(ChestOpenPopup.CardData cardData)
    {
		sharedUI.SetActive(true);
        cd = cardData;
        ud = Singleton<GameSettings>.Instance.GetUnitData(cardData.unitID);

        switch (cardData.cardType)
        {
        case CardType.Common:
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCard);
            ActivateCardGo(0);
            unitsUI.SetActive(true);
            currencyUI.SetActive(false);
            progressBarParent.SetActive(true);

            nameText.text = ud.unitName.ToUpper();
            countText.text = cardData.count + "x";

            nameText.color = unitsColors[0].nameColor;
            countText.color = unitsColors[0].countColor;

            StartCoroutine(IE_Update());

            // The icon name is the part of the prefab path after the first '/', lowercased, e.g.
            // "Units/Knight" → "icon_full_knight". A path without '/' throws, and a missing sprite
            // fails at the texture line.
            Sprite unitIcon = Resources.Load("icon_full_" + 
                Singleton<GameSettings>.Instance.GetUnitPrefab(
                    cardData.unitID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;

            cardGos[0].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = unitIcon.texture;

            break;
        case CardType.Rare:
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCardRare);
            ActivateCardGo(1);
            unitsUI.SetActive(true);
            currencyUI.SetActive(false);
            progressBarParent.SetActive(true);

            nameText.text = ud.unitName.ToUpper();
            countText.text = cardData.count + "x";

            nameText.color = unitsColors[1].nameColor;
            countText.color = unitsColors[1].countColor;

            StartCoroutine(IE_Update());

            unitIcon = Resources.Load("icon_full_" + 
                Singleton<GameSettings>.Instance.GetUnitPrefab(
                    cardData.unitID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;

            cardGos[1].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = unitIcon.texture;

            break;
        case CardType.Epic:
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCardRare);
            ActivateCardGo(2);
            unitsUI.SetActive(true);
            currencyUI.SetActive(false);
            progressBarParent.SetActive(true);

            nameText.text = ud.unitName.ToUpper();
            countText.text = cardData.count + "x";

            nameText.color = unitsColors[2].nameColor;
            countText.color = unitsColors[2].countColor;

            StartCoroutine(IE_Update());

            unitIcon = Resources.Load("icon_full_" + 
                Singleton<GameSettings>.Instance.GetUnitPrefab(
                    cardData.unitID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;

            cardGos[2].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = unitIcon.texture;

            break;

        // Currency cards use their own count text and load no icon, and the unit progress bar is
        // not started.
        case CardType.Coins:
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCard);
            ActivateCardGo(3);
            currencyUI.SetActive(true);
            unitsUI.SetActive(false);
            nameText.text = ScriptLocalization.Get("coinsTitle");
            currencyCountText.text = cardData.count + "x";
            nameText.color = currencyColors[0].nameColor;
            currencyCountText.color = currencyColors[0].countColor;
			break;
        case CardType.Gems:
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCard);
            ActivateCardGo(4);
            currencyUI.SetActive(true);
            unitsUI.SetActive(false);
            nameText.text = ScriptLocalization.Get("diamondsTitle");
            currencyCountText.text = cardData.count + "x";
            nameText.color = currencyColors[1].nameColor;
            currencyCountText.color = currencyColors[1].countColor;

            break;
        case CardType.Consumable:
                Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCard);
                ActivateCardGo(5);
                unitsUI.SetActive(true);
                currencyUI.SetActive(false);
                progressBarParent.SetActive(false);

                nameText.text = ScriptLocalization.Get("defCardsTitle");
                countText.text = cardData.count + "x";

                nameText.color = consumableColors[0].nameColor;
                countText.color = consumableColors[0].countColor;

                // Range(0, 8) yields 0–7, cast to Consumables, with 1 swapped for Barrel. The
                // chosen Render_ sprite has no link to cardData.
                var rand = UnityEngine.Random.Range(0, 8);
                var str = "Render_" + (rand == 1 ? Consumables.Barrel : (Consumables)rand).ToString();
                var icon = Resources.Load(str, typeof(Sprite)) as Sprite;

                cardGos[5].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = icon.texture;

                break;
        // Multiplayer and Count leave the card as it is; a value outside the enum throws.
        case CardType.Multiplayer:
            break;
        case CardType.Count:
            break;
        default:
            throw new ArgumentOutOfRangeException();
        }
    }

    private void ActivateCardGo(int index)
    {
        // Shows the face at index and hides the rest. An out-of-range index hides every face.
        for (int i = 0; i < cardGos.Length; i++)
        {
            if (i == index)
                cardGos[i].SetActive(true);
            else
                cardGos[i].SetActive(false);
        }
    }

    IEnumerator IE_Update()
    {
        // Before the flip animation ends, the bar shows the total without this card's count, so
        // the later countdown reveals the gain.
        SetProgressBarPercentage(CalculateProgressBarPercentage(cd.count));
        SetProgressBarText(cd.count);
        
        while (!AnimationEnded)
            yield return null;

        StartCoroutine(IE_AnimateProgressBar());
    }

    IEnumerator IE_AnimateProgressBar()
    {
        var duration = 1.5f;
        // Falls by count/1.5 per second, so it reaches zero in about 1.5 s. With count 6, after
        // 0.75 s it is 3 and the bar shows cards − 3.
        float toSubstract = cd.count;
        while (toSubstract > 0)
        {
            toSubstract -= (cd.count*Time.deltaTime/duration);
            // The clamp makes the last frame show the full current total exactly.
            toSubstract = Mathf.Max(0f, toSubstract);

            SetProgressBarPercentage(CalculateProgressBarPercentage(Mathf.RoundToInt(toSubstract)));
            SetProgressBarText(Mathf.RoundToInt(toSubstract));
            yield return null;
        }
    }

    private void SetProgressBarPercentage(float zeroToOnePercent)
    {
		progressBar.localScale = new Vector3(zeroToOnePercent, 1, 1);
	}

	/// <summary>
	/// The fill is capped at 1. With cards 12, requirement 10 and subtract 5, it is min(7, 10)/10 =
	/// 0.7; with subtract 0, min(12, 10)/10 = 1.
	/// </summary>
	private float CalculateProgressBarPercentage(int countToSubstract)
	{
		var curCards = Mathf.Min((ud.cards - countToSubstract), ud.GetNextLevelData().requiredCards);

		return ((float)curCards) / ud.GetNextLevelData().requiredCards;
	}

	/// <summary>
	/// The text is not capped, so it can read past the requirement, e.g. "12/10".
	/// </summary>
	private void SetProgressBarText(int countToSubstract)
	{
		progressBarText.text = (ud.cards - countToSubstract) + "/" + ud.GetNextLevelData().requiredCards;
	}

	public void SetFinalCount()
	{
		SetProgressBarPercentage(CalculateProgressBarPercentage(0));
		SetProgressBarText(0);
	}

	/// <summary>
	/// upgradeAvailable takes precedence over justUnlocked. If neither is set, the label keeps its
	/// current state.
	/// </summary>
	public void ShowExtraText()
	{
		if (upgradeAvailable)
		{
			extraText.text = ScriptLocalization.Get("upgradeAvailableRowsTitle");
			extraText.gameObject.SetActive(true);
		}
		else if (justUnlocked)
		{
			extraText.text = ScriptLocalization.Get("unlockedTitle");
			extraText.gameObject.SetActive(true);
		}

	}
}
