/*
 * Offers one skin for one character. Show reads both IDs from the request, picks the price display
 * by currency, and clones the passed model into the container. ExecuteBuy locks the button and
 * outside-tap closing while a purchase request runs. RequestStatus unlocks closing and, on
 * success, applies the skin and hides; on failure it re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinPopup : PopupTemplate
{
    public Text title;
    public Button buy;
    public Text buyText;
    public Text priceValue;
    public Image gemsIcon;
    public Image coinsIcon;
    public Transform modelContainer;
    [Header("Resources")]
    public Color diamondPrice;
    public Color coinsPrice;
    public Sprite buttonGreen;
    public Sprite buttonGreenPressed;
    public Sprite buttonPink;
    public Sprite buttonPinkPressed;


    Transform instantiatedModel;

    int charID;
    int skinID;
    public override void Show()
    {
        base.Show();
        buy.interactable = true;
        // A model left over from an earlier show is destroyed first, so the container holds one
        // copy.
        if (instantiatedModel)
        {
            DestroyImmediate(instantiatedModel.gameObject);
        }
        // Reads back the slots that ShowSkinPopup filled: the character ID from the tournament
        // slot and the skin ID from the area slot.
        charID = popupData.tourneyIndex;
        skinID = popupData.areaIndex;

        CharacterSkin skin = GameSettings.Instance.GetCharacterSkinInfo(skinID, charID);

        Analytics.Instance.logSkinPopup(skinID.ToString(), charID.ToString());

        title.text = GameSettings.Instance.GetUnitData(skin.charID).unitName.ToUpper();

        // A gem price wins whenever it is above 0. With gems 50 and coins 100, only 50 gems is
        // shown.
        if (skin.gems > 0)
        {
            coinsIcon.enabled = false;
            gemsIcon.enabled = true;
            priceValue.color = diamondPrice;
            priceValue.text = skin.gems.ToString();

            // SpriteState is a struct, so the copy is edited and then assigned back for the
            // pressed sprite to apply.
            SpriteState c = buy.spriteState;

            buy.image.sprite = buttonPink;
            c.pressedSprite = buttonPinkPressed;

            buy.spriteState = c;
        }
        else
        {
            gemsIcon.enabled = false;
            coinsIcon.enabled = true;
            priceValue.text = skin.coins.ToString();
            priceValue.color = coinsPrice;

            SpriteState c = buy.spriteState;

            buy.image.sprite = buttonGreen;
            c.pressedSprite = buttonGreenPressed;

            buy.spriteState = c;
        }

        // The model passed in the request is cloned, and only the clone is parented, scaled and
        // moved to the PopUps layer.
        instantiatedModel = Instantiate(popupData.customData as Transform);
        instantiatedModel.gameObject.SetActive(true);
        instantiatedModel.SetParent(modelContainer);
        instantiatedModel.localPosition = Vector3.zero;
        instantiatedModel.localScale = Vector3.one * 200;
        Functions.SetLayerRecursive(instantiatedModel, LayerMask.NameToLayer("PopUps"));
    }

    public void ExecuteBuy()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        // The button and outside-tap closing stay locked until RequestStatus runs, so a second
        // purchase cannot start meanwhile.
        buy.interactable = false;
        PopupManager.Instance.CanHide = false;
        // Passes the character ID first, then the skin ID.
        DatabaseHandler.Instance.RequestBuySkin(popupData.tourneyIndex, popupData.areaIndex);
    }

    public void RequestStatus(bool success)
    {
        PopupManager.Instance.CanHide = true;

        if (success)
        {
            Analytics.Instance.logSkinBuy(skinID.ToString(), charID.ToString());
            AudioManager.Instance.PlayEffect(AudioMenu.Instance.buy);
            // On the upgrade screen the shown unit card takes the skin. Elsewhere an update is
            // requested and also stored in settings.
            if (UIScreenController.Instance.currentScreen is UpgradeScreen)
            {
                (UIScreenController.Instance.GetScreen(UIScreenType.UpgradeScreen) as UpgradeScreen).InstantiatedUnitCard.SetSkin(skinID);
            }
            else
            {
                DatabaseHandler.Instance.RequestSkinUpdate(charID, skinID);
                GameSettings.Instance.SetUnitSkin(charID, skinID);
            }
            Hide();
        }
        else
        {
            // The dialog stays open and buy becomes usable again for another try.
            AudioManager.Instance.PlayEffect(AudioMenu.Instance.noMoney);
            buy.interactable = true;
        }
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();

        // Closing by an outside tap is allowed once the show animation ends.
        PopupManager.Instance.CanHide = true;
    }

    public override void Hide()
    {
        base.Hide();
    }
}
