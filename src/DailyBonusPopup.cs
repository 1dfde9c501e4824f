/*
 * Shows a five-day daily reward track. Show greys out the days before
 * saveData.dailyBonusCurrentIndex, puts saved common, rare and epic cards back on days 0, 2 and 4,
 * and moves the selection frame onto the current day. Collecting locks hiding and asks
 * DatabaseHandler for the bonus. The result returns through CollectCurrency, CollectCard or
 * CollectFailed; the first two animate, then unlock hiding and swap the collect button for close.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusPopup : PopupTemplate
{
    /// <summary>
    /// Per-day references set in the inspector. In this code, texts[0] holds the card name,
    /// texts[1] the count and texts[4] is hidden once a card is known.
    /// </summary>
    [Serializable]
    public struct DailyBonusDay
    {
        public MeshRenderer[] cardMeshes;
        public Text[] texts;
        public Text dayTitle;
        public Image claimed;
        public Transform myTransform;
        public TweenPosition glare;
        public TweenRotation rotate;
        public ParticleSystem effect;
    }

    /// <summary>
    /// The current day index must stay inside this array, or Show and the collect coroutines throw.
    /// </summary>
    public DailyBonusDay[] bonuses = new DailyBonusDay[5];
    public Button collect;
    public Button close;
    public Transform selectionRect;
    
    public override void Show()
    {
        base.Show();
        // Close stays hidden and hiding stays locked until a claim completes.
        close.gameObject.SetActive(false);
        Singleton<PopupManager>.Instance.CanHide = false;
        // Days 0, 2 and 4 hold cards, so only those get their saved card shown again.
        for (int i = 0; i < Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex; i++)
        {
            DisableDay(bonuses[i], i);
            if (i == 0)
            {
                SetCardMesh(bonuses[i], Singleton<GameSettings>.Instance.saveData.dailyCommonID);
            }
            else if (i == 2)
            {
                SetCardMesh(bonuses[i], Singleton<GameSettings>.Instance.saveData.dailyRareID);
            }
            else if (i == 4)
            {
                SetCardMesh(bonuses[i], Singleton<GameSettings>.Instance.saveData.dailyEpicID);
            }
        }
        for (int i = 0; i < bonuses.Length; i++)
        {
            bonuses[i].dayTitle.text = string.Format(I2.Loc.ScriptLocalization.Get("dayTitle"), (i+1).ToString());
        }
        int index = Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex;
        selectionRect.SetParent(bonuses[index].myTransform);
        selectionRect.localPosition = Vector3.zero;
        selectionRect.localScale = Vector3.one;

        // Days 2 and 4 (indexes 1 and 3) use fixed amounts of 1000 coins and 10 gems, put into
        // localized templates.
        bonuses[1].texts[2].text = string.Format(I2.Loc.ScriptLocalization.Get("dailyCoins"), 1000);
        bonuses[3].texts[2].text = string.Format(I2.Loc.ScriptLocalization.Get("dailyGems"), 10);
    }

    void SetCardMesh(DailyBonusDay day, int charID)
    {
        // An ID below 1 means no card is stored, so the default art stays.
        if (charID < 1) return;
        // The sprite name is built from the second segment of the prefab path, lowercased; "A/B"
        // becomes "icon_full_b".
        Sprite card = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        // day is a copy of the struct, but its arrays still point to the same scene components, so
        // these edits show on screen.
        day.cardMeshes[1].material.mainTexture = card.texture;
        day.texts[0].text = Singleton<GameSettings>.Instance.GetUnitData(charID).unitName.ToUpper();
        day.texts[4].enabled = false;
    }

    void DisableDay(DailyBonusDay day, int index)
    {
        for (int i = 0; i < day.cardMeshes.Length; i++)
            day.cardMeshes[i].material.SetColor("_Color", Color.gray);

        for (int i = 0; i < day.texts.Length; i++)
        {
            // Day index 2 keeps its card-name colour, and day index 1 gives its first two texts a
            // fixed RGB colour instead of grey.
            if (index == 2 && i == 0) { continue; }
            if (index == 1 && (i == 1 || i == 0)) { Functions.SetColorRGB(day.texts[i], 0.3019608f, 0.14901961f, 0f); continue; }
            day.texts[i].color = Color.gray;
        }
        day.dayTitle.color = Color.gray;
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.collectChest);
        collect.interactable = false;
        Singleton<PopupManager>.Instance.CanHide = false;
        // No result is handled here; the response arrives later through CollectCurrency,
        // CollectCard or CollectFailed.
        Singleton<DatabaseHandler>.Instance.RequestDailyBonus();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        base.Hide();
    }

    public void CollectCurrency(Currency c)
    {
        StartCoroutine(IE_CollectCurrency(c));
    }

    IEnumerator IE_CollectCurrency(Currency c)
    {
        // The currency effect starts at the current day's position, offset by -2 on z.
        Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(c, bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].myTransform.position + new Vector3(0, 0, -2), transform, gameObject.layer);
        yield return new WaitForSeconds(1.5f);
        Singleton<PopupManager>.Instance.CanHide = true;
        // Close appears 1.5 s after the effect starts.
        collect.gameObject.SetActive(false);
        close.gameObject.SetActive(true);
    }

    public void CollectFailed()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        collect.interactable = true;
    }

    public void CollectCard(int charID, int count)
    {
        StartCoroutine(IE_CollectCard(charID, count));
    }

    IEnumerator IE_CollectCard(int charID, int count)
    {
        Sprite card = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        // The card flips, the rarity sound plays 1.4 s later, the face changes at 2.0 s and close
        // appears at 3.0 s.
        bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].rotate.PlayForward();
        bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].rotate.GetComponent<TweenState>().PlayForward();
        yield return new WaitForSeconds(1.4f);

        if (Singleton<GameSettings>.Instance.GetUnitData(charID).unitRarity == Rarity.Common)
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCard);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestCardRare);
        }

        yield return new WaitForSeconds(0.6f);
        bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].cardMeshes[1].material.mainTexture = card.texture;
        bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].texts[0].text = Singleton<GameSettings>.Instance.GetUnitData(charID).unitName.ToUpper();
        bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].texts[1].text = count.ToString() + "x";
        bonuses[Singleton<GameSettings>.Instance.saveData.dailyBonusCurrentIndex].texts[4].enabled = false;

        yield return new WaitForSeconds(1);
        Singleton<PopupManager>.Instance.CanHide = true;
        collect.gameObject.SetActive(false);
        close.gameObject.SetActive(true);
    }
}
