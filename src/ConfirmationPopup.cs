/*
 * Confirms a purchase. popupData.customData holds a Currency that sets the price colour, the icon
 * and the buy-button sprites. popupData.tourneyIndex picks the product kind: 0 is a chest, 1 a
 * coin pack, 2 a gem pack. areaIndex selects the sprite and particle effect within that kind.
 * Continue plays the buy sound, runs afterOk and closes through base.Hide, so the tap sound in the
 * Hide override is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationPopup : PopupTemplate
{
    public Text title;
    public Text description;
    public Text reward;
    public Text price;
    public Image product;
    public Image rewardCoins;
    public Image rewardGems;
    public GameObject gemsIcon;
    public GameObject coinsIcon;
    public Button buy;
    public GameObject[] particles;
    public GameObject[] particlesGems;

    [Header("Resources")]
    public Color diamondPrice;
    public Color coinPrice;
    public Sprite buttonGreen;
    public Sprite buttonGreenPressed;
    public Sprite buttonPink;
    public Sprite buttonPinkPressed;

    /// <summary>
    /// Cast from popupData.customData at the start of Show.
    /// </summary>
    private Currency type;

    public override void Show()
    {
        base.Show();
        type = (Currency)popupData.customData;
        description.text = popupData.title;
        reward.text = popupData.text;
        // Here tourneyIndex is the product kind and areaIndex is the chest or pack index used in
        // the resource names.
        if (popupData.tourneyIndex == 0) {
            product.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(popupData.areaIndex), typeof(Sprite)) as Sprite;
        } else if (popupData.tourneyIndex == 1) {
            product.sprite = Resources.Load("CoinsIAP_" + popupData.areaIndex, typeof(Sprite)) as Sprite;
            rewardCoins.gameObject.SetActive(true);
            reward.color = coinPrice;
            // Every coin particle is turned off first, so only the one matching this pack stays
            // on.
            for (int i = 0; i < particles.Length; i++) {
                particles[i].SetActive(false);
            }
            // areaIndex must be below particles.Length or this indexing throws.
            particles[popupData.areaIndex].SetActive(true);
        } else if (popupData.tourneyIndex == 2) {
            product.sprite = Resources.Load("GemsIAP_" + popupData.areaIndex, typeof(Sprite)) as Sprite;
            rewardGems.gameObject.SetActive(true);
            reward.color = diamondPrice;
            particlesGems[popupData.areaIndex].SetActive(true);
        }

        switch (type)
        {
            case Currency.coins:
                price.text = Functions.FormatToCurrency(popupData.coins);
                gemsIcon.SetActive(false);
                break;

            // The gem price is also read from popupData.coins. SpriteState is a struct, so it is
            // copied, edited and assigned back to the button.
            case Currency.gems:
                price.color = diamondPrice;
                price.text = Functions.FormatToCurrency(popupData.coins);
                coinsIcon.SetActive(false);
                SpriteState sprites = buy.spriteState;
                buy.image.sprite = buttonPink;
                sprites.pressedSprite = buttonPinkPressed;
                buy.spriteState = sprites;
                break;
        }
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buy);
        popupData.afterOk.Invoke();
        // Calls base.Hide directly, so the tap sound in this class's Hide override does not play
        // over the buy sound.
        base.Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        base.Hide();
    }
}
